/*
 * Sets a Spine animation's state time scale in Start and can deactivate the object when a track
 * completes. Each time it is enabled after the state exists, it rewinds track 0.
 */
using UnityEngine;

using Spine.Unity;
using Spine;

namespace Pankapu
{
	public class SkeletonAnimationHelper : MonoBehaviour
	{
		public SkeletonAnimation Body;
		public float TimeScale = 1f;
		public bool AutoDisable = true;
		public bool ResetTrackTime = true;

		private void Start()
		{
			if (AutoDisable)
			{
				Body.state.Complete += onStateCompleteEventHandler;
			}

			Body.state.TimeScale = TimeScale;
		}

		private void OnEnable()
		{
			if (Body.state != null && ResetTrackTime)
			{
				Body.state.GetCurrent(0).TrackTime = 0f;
			}
		}

		private void onStateCompleteEventHandler(TrackEntry trackEntry)
		{
			gameObject.SetActive(false);
		}
	}
}
