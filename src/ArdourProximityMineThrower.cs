/*
 * Throws a mine when the attack animation fires "colliderActive", ending the previous mine's
 * attack first so each thrower keeps one mine at a time. The mine copies the owner's selected
 * gravity behaviour and gets a launch velocity from ThrowPower and ThrowAngle, mirrored by facing.
 * With circle gravity it spawns at the weapon; otherwise an obstacle overlap at the weapon moves
 * it to the owner's x.
 */
using UnityEngine;
using Spine;

namespace Pankapu
{
	public class ArdourProximityMineThrower : ThrowingWeapon
	{
		public GravityBehaviourSelector		OwnerGravityBehaviourSelector;
		public float						ThrowPower = 8f;
		public float						ThrowAngle = 40f;

		public LayerMask					ObstacleLayer;

		private ArdourProximityMine m_throwedProjectile;

		protected override void OnDestroy ()
		{
			base.OnDestroy();
			OwnerGravityBehaviourSelector = null;
			m_throwedProjectile = null;
		}

		public override void InitializeProjectile (Projectile projectile, float timeElapsedSinceThrow, int index)
		{
			if (m_throwedProjectile)
			{
				m_throwedProjectile.EndAttack (false);
			}

			var gravityProjectile = projectile as ArdourProximityMine;
			gravityProjectile.CopyBehaviour (this.OwnerGravityBehaviourSelector.SelectedBehaviour);
			float angle = Mathf.Deg2Rad * ThrowAngle;
			// With 40 degrees and power 8, the velocity is (6.13, 5.14) facing right and (-6.13,
			// 5.14) facing left. Abs keeps the vertical part positive even when ThrowPower is
			// negative.
			gravityProjectile.LocalVelocity = new Vector2 (Mathf.Cos(angle) * (this.LookingToTheRight ? ThrowPower : -ThrowPower), Mathf.Sin(angle) * Mathf.Abs(ThrowPower));
			// Circle gravity skips the obstacle test and always spawns at the weapon.
			if (gravityProjectile.GravityBehaviour.BehaviourType == AbstractGravityBehaviour.EGravityBehaviourType.Circle)
			{
				projectile.Position = this.Position;
			}
			else
			{
				// The box is the mine's PositionCollider, centred on the weapon and shifted by the
				// collider offset.
				Vector2 bottomLeft = new Vector2 (this.Position.x - gravityProjectile.PositionCollider.size.x / 2f + gravityProjectile.PositionCollider.offset.x,
						this.Position.y - gravityProjectile.PositionCollider.size.y / 2f + gravityProjectile.PositionCollider.offset.y);
				Vector2 topRight = new Vector2 (this.Position.x + gravityProjectile.PositionCollider.size.x / 2f + gravityProjectile.PositionCollider.offset.x,
						this.Position.y + gravityProjectile.PositionCollider.size.y / 2f + gravityProjectile.PositionCollider.offset.y);
				Collider2D hit = Physics2D.OverlapArea (bottomLeft, topRight, ObstacleLayer);
				if (hit)
				{
					// Obstacle hit, put the projectile next to the weapon owner
					projectile.Position = new Vector3 (this.Owner.Position.x, this.Position.y, this.Position.z);
				}
				else
				{
					projectile.Position = this.Position;
				}
			}
			m_throwedProjectile = gravityProjectile;
		}
		protected override void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
		{
			base.onAnimationEvent (trackEntry, e);
			if (IsAttacking && e.Data.Name == "colliderActive")
			{
				ThrowProjectile (0);
			}
		}
	}
}
