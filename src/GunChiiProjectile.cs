/*
 * Turns a projectile's impact into a two-part fade: the particle system is stopped and the
 * animator set to its impact state, and the projectile disables itself only once both report
 * Disabled. OnEnable reactivates both parts so it can fly again.
 */
using System;
using UnityEngine;

namespace Pankapu
{
	public class GunChiiProjectile : MovingProjectile
	{
		public AnimatorController Animator;
		public ParticleSystemController ParticleSystem;

		private int m_disableCount;

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Animator = null;
			ParticleSystem = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			ParticleSystem.gameObject.SetActive(true);
			ParticleSystem.Play();
			Animator.gameObject.SetActive(true);
		}

		protected override void impactImpl()
		{
			base.impactImpl();

			// One count per part; each handler unsubscribes itself, so it decrements only once per
			// impact.
			m_disableCount = 2;

			ParticleSystem.Disabled += onParticleSystemDisabledEventHandler;
			ParticleSystem.Stop();

			Animator.Disabled += onAnimatorDisabledEventHandler;
			Animator.SetBool("impact", true);
		}

		private void onParticleSystemDisabledEventHandler(object sender, EventArgs e)
		{
			ParticleSystem.Disabled -= onParticleSystemDisabledEventHandler;

			m_disableCount--;
			checkDisable();
		}

		private void onAnimatorDisabledEventHandler(object sender, EventArgs e)
		{
			Animator.Disabled -= onAnimatorDisabledEventHandler;

			m_disableCount--;
			checkDisable();
		}

		private void checkDisable()
		{
			if (m_disableCount == 0)
			{
				disable();
			}
		}
	}
}
