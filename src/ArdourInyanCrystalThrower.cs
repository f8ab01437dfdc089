/*
 * Invokes a crystal when the attack animation fires "colliderActive". The crystal this thrower
 * placed before is detonated first, so only the newest one is kept. The crystal's collider box is
 * tested at the weapon position against ObstacleLayer; on overlap it is moved horizontally to the
 * owner's x. The owner's current ground collider is passed to the crystal, which matches it on
 * enable to decide whether it is grounded.
 */
using UnityEngine;
using Spine;

namespace Pankapu
{
	public class ArdourInyanCrystalThrower : InvokingWeapon
	{
		public LayerMask		ObstacleLayer;

		private ArdourInyanCrystal m_throwedObject;

		protected override void OnDestroy ()
		{
			base.OnDestroy();
			m_throwedObject = null;
		}

		protected override void initializeObject (GameElement invokedObject, float timeElapsedSinceThrow)
		{
			if (m_throwedObject)
			{
				m_throwedObject.Impact();
			}

			var crystal = invokedObject as ArdourInyanCrystal;
			// The box corners are the position plus or minus half the size, shifted by the offset.
			// For position (5,2), size (1,2) and offset (0,0.5), the box runs from (4.5,1.5) to
			// (5.5,3.5).
			Vector2 bottomLeft = new Vector2 (this.Position.x - crystal.Collider.size.x / 2f + crystal.Collider.offset.x,
					this.Position.y - crystal.Collider.size.y / 2f + crystal.Collider.offset.y);
			Vector2 topRight = new Vector2 (this.Position.x + crystal.Collider.size.x / 2f + crystal.Collider.offset.x,
					this.Position.y + crystal.Collider.size.y / 2f + crystal.Collider.offset.y);
			Collider2D hit = Physics2D.OverlapArea (bottomLeft, topRight, ObstacleLayer);
			crystal.OwnerGroundCollider = this.Owner.GroundCollider;
			if (hit)
			{
				// Obstacle hit, put the projectile next to the weapon owner
                Vector3 ownerPositionVector = Owner.Position;
				// Only x comes from the owner; y and z stay at the weapon.
				invokedObject.Position = new Vector3 (ownerPositionVector.x, this.Position.y, this.Position.z);
			}
			else
			{
				invokedObject.Position = this.Position;
			}
			m_throwedObject = crystal;
		}

		protected override void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
		{
			base.onAnimationEvent (trackEntry, e);
			if (IsAttacking && e.Data.Name == "colliderActive")
			{
				InvokeObject (0);
			}
		}
	}
}
