/*
 * A gravity mine that does nothing per frame. On impact it stops, clears its ground, hides its
 * body and starts two one-shot explosion animations. When the negative one completes, the
 * explosion is hidden and the mine is disabled. While enabled, it listens for WeaponHit events and
 * freezes any Actor it hits for FreezeDuration using a pooled FreezeStateAction.
 */
using UnityEngine;

namespace Pankapu
{
	public class ArdourUspewaProximityMine : GravityProjectile
	{
		public GameObject			Body;
		public GameObject			Explosion;
		public Spine.Unity.SkeletonAnimation		ExplosionNormal;
		public Spine.Unity.SkeletonAnimation		ExplosionNegative;

		public float				FreezeDuration	= 3f;

		public override void Initialize ()
		{
			base.Initialize ();

			// The body is shown again here because impactImpl hid it during the mine's last use.
			Body.SetActive (true);
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy();

			Body = null;
			Explosion = null;
			ExplosionNormal = null;
			ExplosionNegative = null;
		}

		protected override void OnEnable ()
		{
			base.OnEnable ();
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, onWeaponHitEventHandler);
		}
		protected override void OnDisable ()
		{
			base.OnDisable ();
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, onWeaponHitEventHandler);
		}

		public override void RunImpl (float deltaTime)
		{
		}

		protected override void impactImpl ()
		{
			MovementEnabled = false;
			ClearGround ();

			Body.SetActive (false);
			Explosion.SetActive (true);
			ExplosionNormal.state.SetAnimation (0, "White_Impact", false);
			// Updating by zero time applies the new animation's first pose at once without moving
			// it forward.
			ExplosionNormal.Update(0f);
			ExplosionNegative.state.SetAnimation (0, "Negative_Impact", false);
			ExplosionNegative.Update(0f);
			// Only the negative explosion's completion is awaited; the handler then removes
			// itself.
			ExplosionNegative.state.Complete += onExplosionCompleteEventHandler;
		}

		private void onExplosionCompleteEventHandler (Spine.TrackEntry trackEntry)
		{
			ExplosionNegative.state.Complete -= onExplosionCompleteEventHandler;
			Explosion.SetActive (false);
			disable ();
		}

		private void onWeaponHitEventHandler (PankapuEventArgs args)
		{
			WeaponHitEvent hitEvent = args.Event as WeaponHitEvent;

			Actor target;
			// Only hits by this mine count; targets that are not Actor instances are ignored.
			if (hitEvent.Weapon == this &&
				(target = hitEvent.Target as Actor))
			{
				FreezeStateAction action = ActionPool<FreezeStateAction>.GetAction();
				action.Target = target;
				action.Duration = FreezeDuration;
				action.Start ();
			}
		}
		
	}
}
