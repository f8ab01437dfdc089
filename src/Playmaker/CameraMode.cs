/*
 * Turns inspector fields into a new CameraForcedModeAction on each call. Limits are ignored by
 * default.
 */
using UnityEngine;

namespace Pankapu.Playmaker
{
    public class CameraMode : AbstractPlaymakerAction
    {
        public GameCamera Camera;
        public GameCamera.ECameraType Mode;
        public Transform CameraTarget;
        public Vector2 CameraPosition;
        public bool IgnoreLimits=true;

        public override IAbstractAction CreateAction()
        {
            CameraForcedModeAction action = new CameraForcedModeAction();
            action.Target = Camera;
            // Unity treats a missing or destroyed CameraTarget as false, and only then is the
            // fixed CameraPosition used. Otherwise the target's world position is copied once,
            // when the action is created.
            action.CameraPosition = CameraTarget ? (Vector2)CameraTarget.transform.position : CameraPosition;
            action.CameraTarget = CameraTarget;
            action.Mode = Mode;
            action.IgnoreLimits = IgnoreLimits;
            return action;
        }
    }
}
