/*
 * Cutscene action that shakes the game camera by Amount for the action's Duration with a single
 * ShakeShakeShake call at Trigger; End does nothing, so the shake length is fixed when it starts.
 */
using UnityEngine;

namespace CinemaDirector
{
    [CutsceneItem("Pankapu", "Camera Shake", CutsceneItemGenre.ActorItem)]
    public class CameraShake : CinemaActorAction
    {
        public Vector2 Amount = Vector2.one;

        public override void Trigger(GameObject Actor)
        {
            Pankapu.GameCamera cam = Actor.GetComponent<Pankapu.GameCamera>();

            if (cam)
            {
                cam.ShakeShakeShake(Amount, Duration);
            }
        }

        public override void End(GameObject Actor)
        {

        }
    }
}
