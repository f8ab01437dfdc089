/*
 * Cutscene action that drives the camera to a zoom value by starting a
 * Pankapu.CameraForcedZoomAction with easing.
 */
using UnityEngine;

namespace CinemaDirector
{
    [CutsceneItem("Pankapu", "Camera Zoom", CutsceneItemGenre.ActorItem)]
    public class CameraZoom : CinemaActorAction
    {
        public float Zoom = 1;
        public Pankapu.Helper.Math.EEasingType Easing;

        public override void Trigger(GameObject Actor)
        {
            Pankapu.GameCamera cam = Actor.GetComponent<Pankapu.GameCamera>();

            if(cam)
            {
                Pankapu.CameraForcedZoomAction forcedZoomAction = new Pankapu.CameraForcedZoomAction();
                forcedZoomAction.Target = cam;
                forcedZoomAction.Zoom = Zoom;
                // Speed is the zoom distance divided by Duration, so the change spans the action;
                // e.g. zooming from 1.0 to 1.5 over 2 s gives 0.25 per second.
                forcedZoomAction.Speed = Mathf.Abs(cam.AppliedZoom - Zoom) / Duration;
                forcedZoomAction.Easing = Easing;
                forcedZoomAction.Start();
            }
        }

        public override void End(GameObject Actor)
        {
            
        }
    }
}
