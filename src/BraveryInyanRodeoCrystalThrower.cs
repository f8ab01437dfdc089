/*
 * Launches BraveryInyanRodeoCrystal projectiles from this weapon's position, each using the
 * owner's current gravity behaviour and gravity direction.
 */
using UnityEngine;

namespace Pankapu
{
	public class BraveryInyanRodeoCrystalThrower : ThrowingWeapon
	{
		public GravityBehaviourSelector OwnerGravityBehaviourSelector;

		public Vector2 FirstGroupVelocity = new Vector2(5f, 4f);
		public Vector2 SecondGroupVelocity = new Vector2(10f, 7.5f);


		protected override void OnDestroy()
		{
			base.OnDestroy();
			OwnerGravityBehaviourSelector = null;
		}

		public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
		{
			BraveryInyanRodeoCrystal prject = projectile as BraveryInyanRodeoCrystal;
			
			prject.CopyBehaviour(OwnerGravityBehaviourSelector.SelectedBehaviour);
			prject.Position = Position;
			prject.GravityDirection = Owner.GravityDirection;

			// The first two crystals use FirstGroupVelocity and later ones use
			// SecondGroupVelocity. Even counts go left and odd counts go right, so with the
			// defaults throws 0 to 3 get x values of -5, 5, -10 and 10.
			if (m_projectilesThrowed.Count < 2)
			{
				prject.LocalVelocity = new Vector2(m_projectilesThrowed.Count % 2 == 0 ? -FirstGroupVelocity.x : FirstGroupVelocity.x, FirstGroupVelocity.y);
			}
			else
			{
				prject.LocalVelocity = new Vector2(m_projectilesThrowed.Count % 2 == 0 ? -SecondGroupVelocity.x : SecondGroupVelocity.x, SecondGroupVelocity.y);
			}
		}
	}
}
