/*
 * Moves an arrow straight along its z rotation each frame while it attacks, and ends the attack
 * once its body sprite is no longer visible. When sent back, it mirrors its heading off a surface.
 * On impact it either deactivates at once, if it ended by leaving view, or hides the sprite and
 * plays the impact effect. The effect's Disabled event then calls end, which resets the visuals so
 * the next Initialize starts clean.
 */
using UnityEngine;
using System;

namespace Pankapu
{
    public class ArdourBowProjectile : Projectile
    {

		#region Fields

        public SpriteRenderer Body;
        public float Speed = 40f;
        public AnimatorController ImpactFX;
		/// <summary>
		/// Frame of the last Initialize. RunImpl ignores invisibility on that frame, so the arrow
		/// is not ended as out of view on the frame it was set up.
		/// </summary>
		protected int m_initializeFrame;
		/// <summary>
		/// Set when the attack ended because the arrow left view. impactImpl reads it to skip the
		/// impact effect, then clears it.
		/// </summary>
		protected bool m_out;

		#endregion

		#region Properties

		/// <summary>
		/// When false, the impact effect finishing does not call end, which leaves the subclass to
		/// decide when the projectile finishes.
		/// </summary>
		public virtual bool StopAfterImpactFX { get { return true; } }

		#endregion

		#region Projectile Behavior 

		protected override void Awake ()
		{
			base.Awake ();
			// Subscribed once for the object's lifetime and removed in OnDestroy.
			ImpactFX.Disabled += OnImpactFXDisabledEventHandler;
		}
		protected override void OnDestroy ()
		{
			base.OnDestroy ();
			Body = null;
			if (ImpactFX)
            {
                ImpactFX.Disabled -= OnImpactFXDisabledEventHandler;
			}
			ImpactFX = null;
		}
		public override void Initialize ()
		{
			base.Initialize ();
			m_initializeFrame = Time.frameCount;
		}
		public override void RunImpl (float deltaTime)
		{
			if (IsAttacking)
			{
				var eulerAngle = CachedTransform.eulerAngles.z * Mathf.Deg2Rad;
				// Heading comes from the z rotation. For example, 90° gives (0,1,0), so the arrow
				// moves straight up at Speed units per second.
				var shapecast = new Vector3 (Mathf.Cos (eulerAngle), Mathf.Sin (eulerAngle), 0);
				Position += shapecast * Speed * deltaTime;
				if (!Body.isVisible&&m_initializeFrame!=Time.frameCount)
				{
					m_out = true;
					EndAttack (false);
				}
			}
		}
		protected override void sendBackImpl (Vector3 normal)
		{
				var eulerAngle = CachedTransform.eulerAngles.z *  Mathf.Deg2Rad;
				var shapecast = new Vector3 (Mathf.Cos (eulerAngle), Mathf.Sin (eulerAngle), 0);
				// Reflects the heading with d - 2(d·n)n, given a unit normal. For example, heading
				// (1,0,0) against normal (-1,0,0) gives (-1,0,0), so z becomes 180°.
				var newDir = shapecast - 2 * (Vector3.Dot (shapecast, normal) * normal);
				CachedTransform.eulerAngles = new Vector3 (CachedTransform.eulerAngles.x, CachedTransform.eulerAngles.y, Mathf.Atan2 (newDir.y, newDir.x) * Mathf.Rad2Deg);
		}
		protected override void impactImpl ()
		{
			if (m_out)
			{
				// No effect is played for an arrow that left view; the flag is cleared for the
				// next flight.
				gameObject.SetActive (false);
				m_out = false;
			}
			else
			{
				Body.enabled = false;
				ImpactFX.gameObject.SetActive (true);
			}
		}
		void OnImpactFXDisabledEventHandler (object sender, EventArgs e)
		{
			if (StopAfterImpactFX)
			{
				end ();
			}
		}
		protected virtual void end ()
		{
			disable ();
			Body.enabled = true;
			ImpactFX.gameObject.SetActive (false);
		}

		#endregion
	}
}
