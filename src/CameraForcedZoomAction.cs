/*
 * Pooled instant action that, on start, asks Target to zoom to Zoom at Speed with the chosen
 * easing. InitializeVars resets the target, linear easing, zoom 1 and speed 1 so a reused instance
 * does not keep the previous zoom settings.
 */
using UnityEngine;


namespace Pankapu
{
    public class CameraForcedZoomAction : PooledAbstractAction
    {
        public CameraForcedZoomAction()
        {
        }

        public override EActionType Type
        {
            get { return EActionType.CameraForcedZoom; }
        }

        public override bool IsInstant
        {
            get { return true; }
        }

        public GameCamera Target { get; set; }

        public float Zoom { get; set; }

        public float Speed { get; set; }
        
        public Pankapu.Helper.Math.EEasingType Easing {get; set;}

        public override void InitializeVars()
        {
            Target = null;
			Easing = Pankapu.Helper.Math.EEasingType.Linear;
			Zoom = 1.0f;
			Speed = 1.0f;
        }

		
        protected override void StartImpl()
        {
            base.StartImpl();

            Target.ForceZoom(Zoom, Speed, Easing);
            
        }

    }
}
