/*
 * Fires a timed burst of projectiles once an attack starts. onAttackStartConditionImpl arms a
 * timer, Run advances it with the owner's time scale and throws one projectile per expiry, and
 * after ProjectileCount throws it stops the timer and asks the animator to play the attack
 * recovery.
 */
using UnityEngine;

namespace Pankapu
{
	public class GunChiiWeapon : ThrowingWeapon
	{
		public GunChiiAnimator Animator;

		public float FirstDelay = 1f;
		public float ProjectileInterval = 0.5f;
		public int ProjectileCount = 5;

		private bool m_timerEnabled;
		private float m_timer;
		private float m_timerDuration;
		private int m_projectileCount;

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Animator = null;
		}

		public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
		{
			Vector3 throwDirection = GameManager.Singleton.EnemyTarget.MainWeaponHitCollider.Bounds.center - Position;

			var gunChiiProjectile = (projectile as GunChiiProjectile);
			gunChiiProjectile.Position = Position;
			// Atan2 gives radians and 57.29578 converts them to degrees, so the z rotation points
			// the projectile at the player's hit bounds centre.
			gunChiiProjectile.CachedTransform.eulerAngles = new Vector3(0f, 0f, Mathf.Atan2(throwDirection.y, throwDirection.x) * 57.29578f);
		}

		public override void Run()
		{
			base.Run();

			if (IsAttacking && m_timerEnabled)
			{
				m_timer += Time.deltaTime * Owner.TimeScale;
				if (m_timer > m_timerDuration)
				{
					ThrowProjectile(m_projectileCount++, 0f);
					m_timer = 0f;
					// The first shot waits FirstDelay and later ones ProjectileInterval: the
					// defaults throw just after 1.0, 1.5, 2.0, 2.5 and 3.0 seconds.
					m_timerDuration = ProjectileInterval;

					if (m_projectileCount == ProjectileCount)
					{
						m_timerEnabled = false;
						Animator.PlayAttackRecover();
					}
				}
			}
		}

		protected override void onAttackStartConditionImpl()
		{
			base.onAttackStartConditionImpl();

			m_timerEnabled = true;
			m_timer = 0f;
			m_timerDuration = FirstDelay;
			m_projectileCount = 0;
		}
	}
}
