/*
 * Places each thrown projectile at the weapon and rotates it about z to face the Direction
 * transform, using atan2 of the normalized offset. For example, a target straight above gives
 * (0,1) and 90 degrees, and a target to the left gives 180 degrees.
 */
using UnityEngine;

namespace Pankapu
{
	public class ArdourChiiCompanionThrowingWeapon : ThrowingWeapon
	{
		public Transform		Direction;

		protected override void OnDestroy ()
		{
			base.OnDestroy();
			Direction = null;
		}

		public override void InitializeProjectile (Projectile projectile, float timeElapsedSinceThrow, int index)
		{
			projectile.Position = Position;

			Vector3 dir = (Direction.position - this.Position).normalized;
			projectile.EulerAngles = new Vector3 (0f, 0f, Mathf.Atan2 (dir.y, dir.x) * Mathf.Rad2Deg);
		}
	}
}
