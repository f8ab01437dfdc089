using UnityEngine;

namespace Pankapu {
	/// <summary>
	/// Moves a projectile in a straight line along its z rotation, turned by 180 degrees when it
	/// faces left, until an impact stops it; a send-back reflects that heading off a surface
	/// normal.
	/// </summary>
	public abstract class MovingProjectile : Projectile {
		public float Speed = 5;
		
		// Alive
		private bool m_isAlive;

		public override void Initialize ()
		{
			base.Initialize ();
			m_isAlive = true;
		}
		public override void RunImpl(float deltaTime) {
			if (m_isAlive) {
				// Example: z rotation 0 facing left gives angle π and direction (-1, 0).
				float angle = CachedTransform.eulerAngles.z * Mathf.Deg2Rad;
				if(!LookingToTheRight) {
					angle += Mathf.PI;
				}
				Vector3 dir = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);
	
				Position += dir * Speed * deltaTime;
			}
		}

		protected override void sendBackImpl (Vector3 normal)
		{
			float angle = CachedTransform.eulerAngles.z * Mathf.Deg2Rad;
			if(!LookingToTheRight) {
				angle += Mathf.PI;
			}
			Vector3 dir = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);
			// Example: direction (1, 0) against normal (-1, 0) reflects to (-1, 0); the formula
			// takes the normal as unit length.
			Vector3 reflection = dir - 2 * (Vector3.Dot (dir, normal) * normal);
			// The new angle is stored with the left-facing offset undone, so for a left-facing
			// projectile RunImpl's turn restores its mirrored path.
			CachedTransform.eulerAngles = new Vector3(
				CachedTransform.eulerAngles.x,
				CachedTransform.eulerAngles.y,
				Mathf.Atan2(reflection.y, reflection.x)  * Mathf.Rad2Deg - (LookingToTheRight ? 0f : 180f));
		}

		protected override void impactImpl ()
		{
			// After impact, RunImpl leaves the position unchanged until Initialize runs again.
			m_isAlive = false;
		}
	}
}
