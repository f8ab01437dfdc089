/*
 * Cutscene action that moves the game camera to a target transform plus a 2D offset. At Trigger it
 * builds and starts a Pankapu.CameraTranslationAction carrying the action's duration, easing and
 * limit setting; TargetPosition must be assigned, as it is read without a check.
 */
using UnityEngine;

namespace CinemaDirector
{
    [CutsceneItem("Pankapu", "Camera Translation", CutsceneItemGenre.ActorItem)]
    public class CameraTranslation : CinemaActorAction
    {
        public Transform TargetPosition;
        public Pankapu.Helper.Math.EEasingType EasingType;
        public Vector2 TargetOffset = Vector2.zero;
        public bool IgnoreLimits = true;

        public override void Trigger(GameObject Actor)
        {
            Pankapu.GameCamera camera = Actor.GetComponent<Pankapu.GameCamera>();

            if (camera)
            {
                Pankapu.CameraTranslationAction cameraAction = new Pankapu.CameraTranslationAction();

                cameraAction.Target = camera;
                Vector3 targetPosition = TargetPosition.position;
                // Only x and y are used; e.g. a target at (5,2,-10) with offset (1,-1) gives
                // destination (6,1).
                cameraAction.Destination = new Vector2(targetPosition.x + TargetOffset.x, targetPosition.y + TargetOffset.y);
                // Time already past this item's fire time, so a late trigger starts the move
                // part-way through.
                cameraAction.TimeElapsed = Cutscene.RunningTime - this.Firetime;
                cameraAction.EasingType = EasingType;
                cameraAction.Duration = Duration;
                cameraAction.IgnoreLimits = IgnoreLimits;
                cameraAction.Start();
            }
        }

        public override void End(GameObject Actor)
        {
            
        }
    }
}
