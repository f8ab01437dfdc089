/*
 * Configures each circle projectile as it is thrown: it places the projectile at this weapon's
 * position, sets its travel direction and hands it the owner's circle collider to orbit.
 */
using UnityEngine;

namespace Pankapu
{
	public class IketomiHandCircleProjectileThrower : ThrowingWeapon
	{
		// Ref.
		public CircleGravityBehaviour OwnerCircleGravityBehaviour;

		// Params.
		public float Direction = 1f;

		protected override void OnDestroy()
		{
			base.OnDestroy();

			OwnerCircleGravityBehaviour = null;
		}

		public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
		{
			IketomiHandCircleProjectile ih = projectile as IketomiHandCircleProjectile;
			ih.Position = Position;
			// Only the sign of Speed changes; its configured magnitude is kept. A Direction above
			// zero makes Speed positive, and zero or less makes it negative.
			ih.Speed = (Direction > 0f ? Mathf.Abs(ih.Speed) : -Mathf.Abs(ih.Speed));
			ih.CircleCollider = OwnerCircleGravityBehaviour.CircleCollider;
			ih.CircleColliderTransform = OwnerCircleGravityBehaviour.CircleColliderTransform;
		}
	}
}
