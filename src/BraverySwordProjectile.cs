/*
 * Sword projectile that flies straight, turning its z rotation into a heading and moving at Speed
 * each tick while attacking. It ends its attack once its body sprite is no longer visible.
 * sendBackImpl reflects the heading about a surface normal. impactImpl hides the body and then
 * either disables at once (after leaving view) or shows the impact FX. The FX's Disabled event
 * later ends the projectile.
 */
using System;

namespace Pankapu
{
    public class BraverySwordProjectile : Projectile
    {
        public float Speed = 40;
        public UnityEngine.SpriteRenderer Body;
        public AnimatorController ImpactFX;
        /// <summary>
        /// Frame on which Initialize ran, used to ignore visibility on the spawn frame.
        /// </summary>
        protected int m_initializeFrame;
        /// <summary>
        /// Set when the projectile leaves view, so the next impactImpl disables it without impact
        /// FX.
        /// </summary>
        protected bool m_out;

        protected override void Awake()
        {
            base.Awake();
            // Subscribed once per instance; OnDestroy removes it.
            this.ImpactFX.Disabled += this.OnImpactFXDisabledEventHandler;
        }

        /// <summary>
        /// Subclasses can return false to stay alive after the impact FX finishes.
        /// </summary>
        public virtual bool StopAfterImpactFX
        {
            get
            {
                return true;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.Body = null;
            if (this.ImpactFX)
            {
                this.ImpactFX.Disabled -= this.OnImpactFXDisabledEventHandler;
            }
            this.ImpactFX = null;
        }
        public override void Initialize()
        {
            base.Initialize();
            this.Body.enabled = true;
            // On the spawn frame the renderer has not been drawn yet, so isVisible reads false;
            // recording the frame stops the projectile ending immediately.
            this.m_initializeFrame = UnityEngine.Time.frameCount;
        }

        public override void RunImpl(float deltaTime)
        {
            if (this.IsAttacking)
            {
                // Heading from the z angle; for example, 90 degrees gives (0, 1), straight up.
                float angle = this.CachedTransform.eulerAngles.z * UnityEngine.Mathf.Deg2Rad;
                UnityEngine.Vector3 direction = new UnityEngine.Vector3(UnityEngine.Mathf.Cos(angle), UnityEngine.Mathf.Sin(angle), 0);

                this.Position += direction * this.Speed * deltaTime;

                // m_out is set before EndAttack so impactImpl takes the no-FX branch.
                if (!this.Body.isVisible && this.m_initializeFrame != UnityEngine.Time.frameCount)
                {
                    this.m_out = true;
                    this.EndAttack(false);
                }
            }
        }

        protected override void sendBackImpl(UnityEngine.Vector3 normal)
        {
            float angle = this.CachedTransform.eulerAngles.z * UnityEngine.Mathf.Deg2Rad;
            UnityEngine.Vector3 direction = new UnityEngine.Vector3(UnityEngine.Mathf.Cos(angle), UnityEngine.Mathf.Sin(angle), 0);

            // Mirror reflection r = d - 2(d·n)n, which assumes a unit normal; for example, d = (1,
            // 0) against n = (-1, 0) gives (-1, 0), which becomes a 180 degree angle.
            UnityEngine.Vector3 reflection = direction - 2.0f * (UnityEngine.Vector3.Dot(direction, normal) * normal);

            this.CachedTransform.eulerAngles = new UnityEngine.Vector3(this.CachedTransform.eulerAngles.x, this.CachedTransform.eulerAngles.y, UnityEngine.Mathf.Atan2(reflection.y, reflection.x) * UnityEngine.Mathf.Rad2Deg);
        }

        protected override void impactImpl()
        {
            this.Body.enabled = false;

            // Leaving view disables the projectile directly and clears the flag for the next use.
            if (this.m_out)
            {
                this.disable();
                this.m_out = false;
            }
            else
            {
                // Impact FX plays; when it is disabled, OnImpactFXDisabledEventHandler may call
                // end.
                this.ImpactFX.gameObject.SetActive(true);
            }
        }

        private void OnImpactFXDisabledEventHandler(object sender, EventArgs e)
        {
            // When StopAfterImpactFX is false, the projectile stays active after the FX.
            if (this.StopAfterImpactFX)
            {
                this.end();
            }
        }

        /// <summary>
        /// Hides the FX object and disables the projectile.
        /// </summary>
        protected virtual void end()
        {
            this.ImpactFX.gameObject.SetActive(false);
            this.disable();
        }
    }
}
