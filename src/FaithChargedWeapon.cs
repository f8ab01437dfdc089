/*
 * Faith charged attack that plays an explosion effect when its attack indicator starts and hides
 * it when that animation completes. On the animation's colliderActive event it invokes object 0 at
 * the weapon's position.
 */
using UnityEngine;
using Spine.Unity;
using Spine;

namespace Pankapu
{
	public class FaithChargedWeapon : InvokingWeapon
	{
		public SkeletonAnimation ExplosionFX;

		protected override void OnDestroy()
		{
			base.OnDestroy();

			ExplosionFX = null;
		}

		protected override void initializeObject(GameElement invokedObject, float timeElapsedSinceThrow)
		{
			invokedObject.Position = Position;
		}

		protected override void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
		{
			base.onAnimationEvent(trackEntry, e);

			if (IsAttacking && e.Data.Name == "colliderActive")
			{
				// TrackTime minus the event time, e.g. 0.52 - 0.5 = 0.02 s, tells the invoked
				// object how late the event is being handled.
				InvokeObject(0, trackEntry.TrackTime - e.Time);
			}
		}

		protected override void onAttackStartIndicatorImpl()
		{
			base.onAttackStartIndicatorImpl();

			ExplosionFX.gameObject.SetActive(true);
			ExplosionFX.state.SetAnimation(0, "explosion", false);
			ExplosionFX.state.Complete += onExplosionFXCompleteEventHandler;
		}

		private void onExplosionFXCompleteEventHandler(TrackEntry trackEntry)
		{
			ExplosionFX.state.Complete -= onExplosionFXCompleteEventHandler;

			ExplosionFX.gameObject.SetActive(false);
		}
	}
}
