/*
 * Copies the configured camera, shake amount and duration into a new CameraShakeAction on each
 * call.
 */
using UnityEngine;

namespace Pankapu.Playmaker
{
    public class CameraShake : AbstractPlaymakerAction
    {
        public GameCamera Camera;
        public Vector2 Amount;
        public float Duration;


        public override IAbstractAction CreateAction()
        {
            CameraShakeAction action = new CameraShakeAction();
            action.Target = Camera;
            action.Amount = Amount;
            action.Duration = Duration;
            return action;
        }
    }
}
