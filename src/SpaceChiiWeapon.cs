/*
 * Fires single projectiles from the weapon's position, at most one per DelayBetweenProjectile
 * while attacking, each marked with the owner's current aegis type.
 */
namespace Pankapu
{
	using UnityEngine;

	/// <summary> Space Chii's classic weapons </summary>
	public class SpaceChiiWeapon : ThrowingWeapon
	{
		public float DelayBetweenProjectile = 0.25f;
		private float m_attackTimer;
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

		protected override void onAttackStartConditionImpl()
		{
			base.onAttackStartConditionImpl();

			// At attack start, a shot fires immediately only if the delay has already passed since
			// the last one; the timer then restarts from zero.
			if(this.m_attackTimer > this.DelayBetweenProjectile)
			{
				this.m_attackTimer = 0f;
				this.ThrowProjectile(0);
			}
		}

		public override void Run()
		{
			base.Run();

			// The timer grows on every Run, even when not attacking, so the first attack start
			// after a pause fires at once.
			this.m_attackTimer += Time.deltaTime;
			if(this.IsAttacking && this.m_attackTimer > this.DelayBetweenProjectile)
			{
				this.ThrowProjectile(0);
				// Subtracting rather than zeroing keeps the extra time. Example: with a delay of
				// 0.25 and a timer of 0.27, the timer is left at 0.02.
				this.m_attackTimer -= this.DelayBetweenProjectile;
			}
		}

		public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
		{
			SpaceChiiProjectile spaceChiiProjectile = projectile as SpaceChiiProjectile;
			spaceChiiProjectile.Position = this.Position;
			spaceChiiProjectile.LookingToTheRight = true;
			spaceChiiProjectile.Aegis = this.m_actor.CurrentAegisType;
			spaceChiiProjectile.SpecialProjectile = false;
		}
	}
}
