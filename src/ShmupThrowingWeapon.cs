/*
 * Places and aims each projectile a Shmup throws. On the attack animation's colliderActive event
 * during an attack it throws index 0, plus indices 1 to 2 in Cone mode or 1 to 7 in Circle mode,
 * as read from the controller's ShootMode. InitializeProjectile then sets each projectile's
 * position, owner aegis, life span and rotation from its index and the facing direction.
 */
using UnityEngine;

namespace Pankapu
{
    public class ShmupThrowingWeapon
        : ThrowingWeapon
    {
        #region Editor Members

        public ShmupController  Controller;

        public float            OverridedProjectileLifeSpan = 5f;
        public bool             OverrideProjectileLifeSpan;

        #endregion

        #region Private Members

        private Shmup m_owner;

        /// <summary>
        /// The first projectile's own LifeSpan is captured once and reused whenever
        /// OverrideProjectileLifeSpan is off, because the override writes LifeSpan on every
        /// projectile it initializes.
        /// </summary>
        private bool m_initialProjectileLifeSpanInitialized;
        private float m_initialProjectileLifeSpan;

        #endregion

        #region Methods

        protected override void Awake()
        {
            base.Awake();

            m_owner = Owner as Shmup;
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();

            Controller = null;
            m_owner = null;
        }
        
        public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
        {
            ShmupProjectile typedProjectile = projectile as ShmupProjectile;
            if(!m_initialProjectileLifeSpanInitialized)
            {
                m_initialProjectileLifeSpan = typedProjectile.LifeSpan;
                m_initialProjectileLifeSpanInitialized = true;
            }

            typedProjectile.Position = Position;
            typedProjectile.Aegis = m_owner.Aegis;
            typedProjectile.LifeSpan = OverrideProjectileLifeSpan ? OverridedProjectileLifeSpan : m_initialProjectileLifeSpan;

            if (Controller.ShootMode == ShmupController.EShootMode.Circle)
            {
                // Circle spreads the indices over eighths of a turn, whatever the facing: index 3
                // gives Lerp(0, 360, 0.375) = 135 degrees, and indices 0 to 7 cover 0 to 315
                // degrees in steps of 45.
                typedProjectile.EulerAngles = new Vector3(0f, 0f, Mathf.Lerp(0f, 360f, index / 8f));
            }
            else if (index == 0)
            {
                // Straight and Cone aim index 0 along the facing, 0 or 180 degrees; Cone adds 30
                // degrees up and down, mirrored to 150 and 210 degrees when facing left.
                typedProjectile.EulerAngles = new Vector3(0f, 0f, (LookingToTheRight ? 0f : 180f));
            }
            else if (index == 1)
            {
                typedProjectile.EulerAngles = new Vector3(0f, 0f, (LookingToTheRight ? 30f : 150f));
            }
            else if (index == 2)
            {
                typedProjectile.EulerAngles = new Vector3(0f, 0f, (LookingToTheRight ? -30f : 210f));
            }
        }
        protected override void onAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e)
        {
            base.onAnimationEvent(trackEntry, e);

            if (IsAttacking)
            {
                // Projectiles are released at the animation's colliderActive event, and only while
                // an attack is running.
                if (e.Data.Name == "colliderActive")
                {
                    ThrowProjectile(0);

                    switch (Controller.ShootMode)
                    {
                        case ShmupController.EShootMode.Cone:
                            ThrowProjectile(1);
                            ThrowProjectile(2);
                            break;
                        case ShmupController.EShootMode.Circle:
                            ThrowProjectile(1);
                            ThrowProjectile(2);
                            ThrowProjectile(3);
                            ThrowProjectile(4);
                            ThrowProjectile(5);
                            ThrowProjectile(6);
                            ThrowProjectile(7);
                            break;

                    }
                }
            }
        }
        #endregion
    }
}
