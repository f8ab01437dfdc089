/*
 * Throws meteors toward the owner's circle centre when the attack animation fires
 * "colliderActive". It keeps a list of live meteors, which the hand controller ends on despawn. A
 * meteor enters the list when it is initialized and leaves it when its AttackEnd event arrives, a
 * handler registered only while this weapon is enabled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
	public class IketomiHandMeteorThrower : ThrowingWeapon
	{
		// Ref.
		public CircleGravityBehaviour OwnerGravityBehaviour;
		/// <summary>
		/// This list is public and iterated by the hand controller, so the thrower's handler must
		/// remove ended meteors for it to stay current.
		/// </summary>
		public List<IketomiHandMeteor> AliveMeteors = new List<IketomiHandMeteor>();

		// Params.
		public float MeteorSpeed = 12f;
		public int AliveMeteorCount { get { return AliveMeteors.Count; } }

		protected override void OnDestroy()
		{
			base.OnDestroy();

			OwnerGravityBehaviour = null;
			AliveMeteors = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
		}

		public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
		{
			IketomiHandMeteor meteor = projectile as IketomiHandMeteor;
			meteor.GroundCollider = OwnerGravityBehaviour.CircleCollider;
			meteor.GroundColliderTransform = OwnerGravityBehaviour.CircleColliderTransform;
			AliveMeteors.Add(meteor);

			// Meteor.
			meteor.Position = Position;
			meteor.GeneratePuddle = true;
			meteor.Speed = MeteorSpeed;
			// The direction is normalized from the spawn point to the circle centre, so the
			// meteor's Speed alone sets how fast it falls.
			meteor.Direction = (OwnerGravityBehaviour.CircleColliderTransform.position - meteor.Position).normalized;
		}

		protected override void onAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e)
		{
			base.onAnimationEvent(trackEntry, e);

			// Start collider.
			if (IsAttacking && e.Data.Name == "colliderActive")
			{
				ThrowProjectile(0, 0f);
			}
		}

		private void onAttackEndEventHandler(PankapuEventArgs args)
		{
			AttackEndEvent ev = args.Event as AttackEndEvent;
			// Filters by owner and projectile flag. The cast returns null for other projectile
			// types, which are then skipped.
			if (ev.Weapon.Owner == Owner && ev.Weapon.IsProjectile)
			{
				IketomiHandMeteor meteor = ev.Weapon as IketomiHandMeteor;
				if (meteor)
				{
					AliveMeteors.Remove(meteor);
				}
			}
		}
	}
}
