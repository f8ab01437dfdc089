/*
 * Plays the sound emitter whenever the assigned Spine skeleton fires any animation event.
 */
using UnityEngine;
using Spine.Unity;
using FMODUnity;

namespace Pankapu
{
	public class TheGardenSproutSoundManager : MonoBehaviour 
	{
		public SkeletonAnimation Skeleton;
		public StudioEventEmitter SoundEmitter;

		private void Start()
		{
			if (Skeleton)
			{
				Skeleton.state.Event -= onAnimationEvent;
				Skeleton.state.Event += onAnimationEvent;
			}
		}

		private void OnEnable()
		{
			// OnEnable can run before the skeleton's state exists, so Start subscribes again;
			// removing the handler first keeps a single subscription.
			if (Skeleton && Skeleton.state != null)
			{
				Skeleton.state.Event -= onAnimationEvent;
				Skeleton.state.Event += onAnimationEvent;
			}
		}

		private void OnDisable()
		{
			if (Skeleton)
			{ 
				Skeleton.state.Event -= onAnimationEvent;
			}
		}

		private void onAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e)
		{
			SoundEmitter.Play();
		}
	}
}
