/*
 * Builds a CameraTranslationAction from inspector fields. A set DestionationTransform overrides
 * Destination with its position at creation time. A nonzero Speed makes the action replace
 * Duration with a distance-based value when it starts.
 */
using UnityEngine;

namespace Pankapu.Playmaker
{
    public class CameraTranslation : AbstractPlaymakerAction
    {
		public GameCamera Camera;
		public Vector2 Destination;
		public Transform DestionationTransform;
        public float Duration;
        public float Speed;
        public Pankapu.Helper.Math.EEasingType EasingType = Pankapu.Helper.Math.EEasingType.CubicInOut;
        public bool IgnoreLimits=true;

        public override IAbstractAction CreateAction()
        {			
			return new CameraTranslationAction(){Target=Camera, Destination= (DestionationTransform)? (Vector2)DestionationTransform.position:Destination, Duration=Duration, Speed=Speed, EasingType=EasingType, IgnoreLimits=IgnoreLimits};
        }
    }
}
