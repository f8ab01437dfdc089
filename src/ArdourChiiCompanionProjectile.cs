/*
 * Moves a projectile in a straight line along its z rotation while it attacks, and ends the attack
 * once its sprite is no longer visible. On impact it hides the sprite. A projectile that went off
 * screen is disabled at once; otherwise the Impact animator is shown, and its Disabled event
 * disables the projectile.
 */
using UnityEngine;
using System;

namespace Pankapu
{
	public class ArdourChiiCompanionProjectile : MovingProjectile
	{
		public SpriteRenderer			Body;
		public AnimatorController		Impact;

		/// <summary>
		/// Frame number recorded by Initialize; RunImpl uses it so the visibility check is skipped
		/// on that same frame.
		/// </summary>
		protected int m_initializeFrame;
		protected bool m_out;

		protected override void Awake ()
		{
			base.Awake();
			Impact.Disabled += onInmpactDisabledEventHandler;
		}
		protected override void OnDestroy ()
		{
			base.OnDestroy();
			Body = null;
			if (Impact)
			{
				Impact.Disabled -= onInmpactDisabledEventHandler;
			}
			Impact = null;
		}

		public override void Initialize ()
		{
			base.Initialize ();
			Body.enabled = true;
			m_initializeFrame = Time.frameCount;
		}

		public override void RunImpl (float deltaTime)
		{
			if (IsAttacking)
			{
				float angle = CachedTransform.eulerAngles.z * Mathf.Deg2Rad;
				Vector3 direction = new Vector3 (Mathf.Cos (angle), Mathf.Sin (angle), 0f);

				Position += direction * Speed * deltaTime;

				// Without the frame check, a projectile that has not yet been rendered would be
				// ended on the frame it was initialized.
				if (!Body.isVisible && m_initializeFrame != Time.frameCount)
				{
					// m_out tells impactImpl that the attack ended off screen rather than on a
					// hit.
					m_out = true;
					EndAttack(false);
				}
			}
		}

		protected override void impactImpl ()
		{
			base.impactImpl ();
			Body.enabled = false;
			if (m_out)
			{
				disable();
				// The flag is reset so a pooled reuse starts with a normal hit impact.
				m_out = false;
			}
			else
			{
				Impact.gameObject.SetActive(true);
			}
		}

		private void onInmpactDisabledEventHandler(object sender, EventArgs e)
		{
			disable();
		}

	}
}
