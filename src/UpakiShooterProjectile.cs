/*
 * Moves a lobbed projectile under constant gravity until it impacts, turning it to face its
 * velocity. sendBackImpl mirrors the horizontal velocity. impactImpl stops the motion, sets the
 * animator's "impact" flag and plays the impact sound. Gravity and Velocity are set when the
 * shooter's weapon initializes the projectile.
 */
using UnityEngine;
using Pankapu.Helper;

namespace Pankapu
{
    public class UpakiShooterProjectile : Projectile
    {
        #region Attributes

        #region Protected

        private Vector3 m_velocity;

        private bool m_isAlive;

        #endregion

        #region Public

        public Animator Animator;

        public float Gravity
        {
            get;
            set;
        }

        public FMODUnity.StudioEventEmitter ImpactEmitter;

        #endregion

        public UpakiShooterProjectile()
        {
        }

        #endregion

        #region Properties

        public Vector3 Velocity
        {
            get { return m_velocity; }
            set { m_velocity = value; }
        }

        #endregion

        #region General Methods

        public override void Initialize()
        {
            base.Initialize();

            m_isAlive = true;
        }

        public override void RunImpl(float deltaTime)
        {
            if (m_isAlive)
            {
                // Compute velocity and position
                m_velocity.y += Gravity * deltaTime;
                // Velocity is updated before position. For example, with Gravity -25 and deltaTime
                // 0.02, y velocity drops by 0.5 per step. The z rotation then follows Atan2 of the
                // velocity, so (1,1) gives 45 degrees.
                Position += Velocity * deltaTime;

                // Compute orientation
                m_transform.eulerAngles = new Vector3(m_transform.eulerAngles.x, m_transform.eulerAngles.y, Mathf.Atan2(Velocity.y, Velocity.x) * Mathf.Rad2Deg);
            }
        }

        /// <summary>
        /// The normal is ignored, and the vertical velocity is kept as it is.
        /// </summary>
        protected override void sendBackImpl(Vector3 normal)
        {
            // Inverse x velocity
            m_velocity.x = -m_velocity.x;
        }

        protected override void impactImpl()
        {
            // Stops RunImpl from moving or rotating the projectile any further.
            m_isAlive = false;

            // Start FX
            Animator.SetBool("impact", true);
            ImpactEmitter.Play();
        }

        #endregion
    }
}
