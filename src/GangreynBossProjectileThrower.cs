/*
 * Throws one boss projectile when the attack animation fires its collider event, aiming it at the
 * enemy target.
 */
using UnityEngine;
using Spine;

namespace Pankapu
{		
	public class GangreynBossProjectileThrower : ThrowingWeapon
	{
		public GangreynBossProjectile ProjectileThrowed;
		public float WarningDuration = 1f;
		public float ProjectileSpeed = 10f;

		protected override void OnDestroy()
		{
			base.OnDestroy();

			ProjectileThrowed = null;
		}

		public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
		{
			// The projectile must be a GangreynBossProjectile; otherwise the cast yields null and
			// the next line throws. Direction is fixed from this thrower's position at throw time.
			ProjectileThrowed = projectile as GangreynBossProjectile;

			ProjectileThrowed.Speed = ProjectileSpeed;
			ProjectileThrowed.Position = this.Position;
			ProjectileThrowed.Direction = (GameManager.Singleton.EnemyTarget.PositionColliderBounds.center - this.Position).normalized;
		}

		protected override void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
		{
			base.onAnimationEvent(trackEntry, e);
			if (IsAttacking && e.Data.Name == "colliderActive")
			{
				ThrowProjectile(0, 0f);
			}
		}
	}
}
