/*
 * Ballistic projectile thrown by the Gelaflor's weapon. On each frame it is attacking, it adds
 * Gravity to its vertical velocity, moves by that velocity and rotates to point along its path. An
 * impact sets the animator's "impact" flag, and when the animator reports it is disabled, the
 * projectile's game object is deactivated.
 */
using Spine;
using UnityEngine;

namespace Pankapu
{
    public class GelaflorProjectile : Projectile
    {
        public AnimatorController Animator;
        public float Gravity { get; set; }
        /// <summary>
        /// A backing field is needed because Vector3 is a struct: RunImpl and sendBackImpl change
        /// single components in place, which a property copy would not allow.
        /// </summary>
        private Vector3 m_velocity;
        public Vector3 Velocity { get { return m_velocity; } set { m_velocity = value; } }

        protected override void Awake()
        {
            base.Awake();
            Animator.Disabled += onAnimatorDisabledEventHandler;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (Animator)
            {
                Animator.Disabled -= onAnimatorDisabledEventHandler;
            }
            Animator = null;
        }

        public override void Initialize()
        {
            base.Initialize();
            Animator.gameObject.SetActive(true);
        }

        public override void RunImpl(float deltaTime)
        {
            if (IsAttacking)
            {
                // Velocity is updated before position: with a Gravity of -25, a dt of 0.02 and a
                // vy of 10, vy becomes 9.5 and y moves by 0.19.
                m_velocity.y += Gravity * deltaTime;
                Position += Velocity * deltaTime;
                // Atan2 turns the velocity into a z angle: a velocity of (1, 1) gives 45 degrees,
                // and (-1, 0) gives 180.
                m_transform.eulerAngles = new Vector3(m_transform.eulerAngles.x, m_transform.eulerAngles.y, Mathf.Atan2(Velocity.y, Velocity.x) * Mathf.Rad2Deg);

            }
        }

        protected override void sendBackImpl(Vector3 normal)
        {
            // Sending the projectile back flips only the horizontal speed; the vertical motion and
            // gravity carry on.
            m_velocity.x = -m_velocity.x;
        }

        protected override void impactImpl()
        {
            Animator.SetBool("impact", true);
        }

        private void onAnimatorDisabledEventHandler(object sender, System.EventArgs e)
        {
            gameObject.SetActive(false);
        }
    }
}
