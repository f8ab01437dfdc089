/*
 * Creates a CameraForcedZoomAction from the configured camera, easing, zoom and speed. The
 * defaults here are linear easing, zoom 1 and speed 0.1.
 */
using UnityEngine;

namespace Pankapu.Playmaker
{
	public class CameraZoom : AbstractPlaymakerAction
	{
	    public GameCamera Camera;
		public Pankapu.Helper.Math.EEasingType Easing = Pankapu.Helper.Math.EEasingType.Linear;

		public float Zoom = 1.0f;
		public float Speed = 0.1f;


		public override IAbstractAction CreateAction()
		{
			
			
			return new CameraForcedZoomAction(){Target=Camera, Zoom=Zoom, Speed=Speed, Easing=Easing};
		}
	}
}
