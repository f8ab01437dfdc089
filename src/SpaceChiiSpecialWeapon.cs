/*
 * Places each thrown projectile on a circle around the weapon, spread evenly by index over the
 * current combo's throw count. Each projectile is rotated to point outward and takes the owner's
 * current aegis type.
 */
namespace Pankapu
{
	using UnityEngine;

	/// <summary> Space Chii's special weapons </summary>
	public class SpaceChiiSpecialWeapon : ThrowingWeapon
	{
		private SpaceChii m_actor;

		protected override void Awake()
		{
			base.Awake();
			this.m_actor = this.Owner as SpaceChii;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			this.m_actor = null;
		}

		public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
		{
			SpaceChiiProjectile spaceChiiProjectile = projectile as SpaceChiiProjectile;
			// Example: with 4 throw timers, indexes 0, 1, 2 and 3 get 0°, 90°, 180° and 270°.
			float angle = Mathf.Lerp(0, 360f, (float)index / (float)this.CurrentCombo.ThrowTimers.Length);
			float rad = angle * Mathf.Deg2Rad;

			// The circle has a radius of 1.45 and is centred 0.85 above the weapon's position.
			spaceChiiProjectile.Position = this.Position + new Vector3(Mathf.Cos(rad) * 1.45f, 0.85f + Mathf.Sin(rad) * 1.45f, 0f);
			spaceChiiProjectile.EulerAngles = new Vector3(0f, 0f, angle);
			spaceChiiProjectile.Aegis = this.m_actor.CurrentAegisType;
			spaceChiiProjectile.SpecialProjectile = true;
		}
	}
}
