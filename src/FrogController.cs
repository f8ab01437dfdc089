/*
 * Drives a Frog through a repeating series of parabolic jumps. Each landing (Behaviour.EndReached)
 * does three things: it starts a delay timer, fires the weapon shortly afterwards and moves the
 * jump index one step in a ping-pong walk over Jumps. When the timer passes DelayBetweenJump,
 * compute starts a dizziness-invulnerability action, turns the frog toward the jump and plays the
 * startup animation. The end of that animation launches the jump, and the end of the recover
 * animation stops the invulnerability action.
 */
using Boomlagoon.JSON;
using Spine;
using System;
using UnityEngine;

namespace Pankapu
{
    public class FrogController : ActorController
    {
        #region SUBCLASSES
        [Serializable]
        public class ParabolaInfo
        {
            /// <summary>
            /// Apex offset of one jump. TargetDisplacement is the landing height relative to the
            /// start, used by the reverse-jump maths below.
            /// </summary>
            public Vector3 TopPosition = Vector3.up * 8.0f + Vector3.left * 3.0f;
            public float TargetDisplacement;
        }
        #endregion

        #region PUBLIC_FIELDS
        public JumpActorBehaviour Behaviour;
        public FrogAnimator Animator;
        /// <summary>
        /// Walked forward and then backward. With three entries the order is 0, 1, 2, 2 reversed, 1
        /// reversed, 0 reversed, then 0 again.
        /// </summary>
        public ParabolaInfo[] Jumps = new ParabolaInfo[] { new ParabolaInfo() };
        /// <summary>
        /// Seconds between a landing and the next jump startup.
        /// </summary>
        public float DelayBetweenJump = 2.0f;
        #endregion

        #region PRIVATE_FIELDS
        private Frog m_target;
        private bool m_jumpTimerEnabled;
        /// <summary>
        /// initializeVars sets this to +Infinity while the timer is still disabled, so the first
        /// compute call starts a jump at once.
        /// </summary>
        private float m_jumpTimer;

        private int m_currentJumpIndex;
        private bool m_reverse;

		/// <summary>
		/// Kept so the end of the recover animation can stop the same pooled action that compute
		/// started.
		/// </summary>
		private DizzinessInvulnerabilityAction m_dizzinessInvulnerability;
        #endregion

        #region PROPERTIES
        #endregion

        #region CONSTRUCTORS
        #endregion

        #region UNITY_CALLBACKS
        protected override void Awake()
        {
            base.Awake();

            Animator.AnimationEnd += onAnimationEndEventHandler;
            Behaviour.EndReached += onBehaviourEndReached;

            m_target = Target as Frog;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Jumps = null;
            Behaviour = null;
            Animator = null;
            m_target = null;
            m_dizzinessInvulnerability = null;
        }
        #endregion

        #region EVENT_HANDLERS
        private void onAnimationEndEventHandler(TrackEntry trackEntry)
        {
            var animationName = trackEntry.Animation.Name;

            if (animationName == "OK_jump_00_startup")
            {
                m_target.StartMovement();

                var parabolaInfo = Jumps[m_currentJumpIndex];
                var topPosition = parabolaInfo.TopPosition;
                var targetDisplacement = parabolaInfo.TargetDisplacement;

                // Rebuilds the forward jump so the frog retraces it from its landing point.
                // flightTime is the time to rise to the apex and Vo is the launch velocity, and
                // tVo solves y(t) = targetDisplacement for the landing time. Example with apex
                // (-3, 8), gravity -20 and displacement 0: flightTime is 0.894, Vo is (-3.35,
                // 17.9) and tVo is 1.79, so the landing offset is (-6, 0). The new apex is
                // therefore (3, 8), the mirror image of the original.
                if (m_reverse)
                {
                    var flightTime = Mathf.Sqrt(2 * topPosition.y / -Behaviour.Gravity);

                    var Vo = new Vector3(topPosition.x / flightTime, 2 * topPosition.y / flightTime, 0);
                    var tVo = (Vo.y + Mathf.Sqrt(Vo.y * Vo.y + 2 * -Behaviour.Gravity * -targetDisplacement)) / -Behaviour.Gravity;

                    var tVo2 = new Vector3(Vo.x * tVo, targetDisplacement);

                    topPosition -= tVo2;
                    // Land back at the height where the forward jump started.
                    targetDisplacement = -targetDisplacement;
                }

                m_target.StartJump(topPosition, targetDisplacement);
            }

            else if (animationName == "OK_jump_04_recover")
            {
                m_dizzinessInvulnerability.Stop();
            }
        }

        private void onBehaviourEndReached(object sender, EventArgs e)
        {
            m_jumpTimer = 0.0f;
            m_jumpTimerEnabled = true;

            // Fires by method name 0.08 s after the landing.
            Invoke("UseWeapon", 0.08f);

            // At either end of Jumps the index stays where it is and only the direction flips, so
            // the end jump is replayed in the other direction.
            if (m_reverse)
            {
                if (m_currentJumpIndex > 0)
                    m_currentJumpIndex--;
                else
                    m_reverse = false;
            }
            else
            {
                if (m_currentJumpIndex < Jumps.Length - 1)
                    m_currentJumpIndex++;
                else
                    m_reverse = true;
            }

            m_target.EndMovement();
        }
        #endregion

        #region PRIVATE_METHODS

        private void UseWeapon()
        {
            m_target.Weapon.Use();
        }

        protected override void initializeVars()
        {
            m_jumpTimer = float.PositiveInfinity;
        }

        protected override void compute(float deltaTime)
        {
            // Keeps movement running for as long as a jump is in progress.
            if (m_target.IsJumping && !m_target.IsMoving)
                m_target.StartMovement();

            if (m_jumpTimerEnabled)
                m_jumpTimer += deltaTime;

            // The timer only advances while it is enabled, that is between a landing and the next
            // startup.
            if (m_jumpTimer > DelayBetweenJump)
            {
				m_dizzinessInvulnerability = ActionPool<DizzinessInvulnerabilityAction>.GetAction ();
				m_dizzinessInvulnerability.Target = this;
				m_dizzinessInvulnerability.Start ();

                var parabolaInfo = Jumps[m_currentJumpIndex];
                var topPosition = parabolaInfo.TopPosition;
                
                if (m_reverse)
                    topPosition.x = -topPosition.x;

                LookingToTheRight = topPosition.x >= 0.0f;

                Animator.PlayJumpStartup();

                m_jumpTimer = 0.0f;
                m_jumpTimerEnabled = false;
            }
        }
        #endregion
    }
}
