/*
 * Runs the per-frame behaviour of a ZoldateBoots enemy from compute. While the actor is not dizzy
 * and no attack is running, it faces the enemy target. If its melee range overlaps the target's
 * weapon collider, it stops and swings the melee weapon; otherwise it may stomp with the stunning
 * weapon on a random timer, or keep moving. Two timers pace the attacks, and each is reset to a
 * fresh random delay when it fires. The Spine events startMoving and endMoving from Animator start
 * and end movement. A hit on the actor makes it turn toward the target on the next frame outside
 * melee reach.
 */
using UnityEngine;
using Pankapu.Helper;
using Spine;

namespace Pankapu 
{ 
    public class ZoldateBootsController : RunnerBasicController<ZoldateBoots> 
    {
        #region Consts

        public const string EVENT_START_MOVING = "startMoving";
        public const string EVENT_END_MOVING = "endMoving";

        #endregion


        #region Inspector Variables

        public float VisionLength = 12.0f;
        public float MeleeWeaponMinDelay = 2.5f;
        public float MeleeWeaponMaxDelay = 3f;
        public float FootStompInitialDelay = 1f;
        public float FootStompMinDelay = 2f;
        public float FootStompMaxDelay = 2.5f;
        public ActorAnimator Animator;
        public RendererVisibility BodyRenderer;
        public Transform Eye;
        public LayerMask ObstacleLayer;
        public Rect MeleeWeaponRange;

        #endregion

        #region Private Variables

        /// <summary>
        /// Seconds since the last melee use. An attack needs this above m_attackTimerTick, which
        /// starts at 0, so the first in-range grounded frame can attack at once.
        /// </summary>
        private float m_attackTimer;
        private float m_attackTimerTick;
        private float m_footStompTimer;
        private float m_footStompTimerTick;
        /// <summary>
        /// Set together with m_lastAttackPosition on each melee use; moving more than 1 unit from
        /// that spot allows an attack before the timer runs out.
        /// </summary>
        private bool m_hasLastAttackPosition;
        private Vector3 m_lastAttackPosition;
        private bool m_turnToTarget;
        private bool m_runAnimationStarted;

        #endregion


        protected override void initializeVars()
        {
            m_attackTimer = 0;
            m_attackTimerTick = 0;
            m_footStompTimer = 0;
            // The first stomp waits FootStompInitialDelay seconds; OnEnable resets both stomp
            // values the same way.
            m_footStompTimerTick = FootStompInitialDelay;
            m_turnToTarget = false;
            m_hasLastAttackPosition = false;
            m_runAnimationStarted = false;
        }

        protected override void Awake()
        {
            base.Awake();

            Animator.AnimationEvent += onAnimationEvent;
            Animator.AnimationEnd += onAnimationEndedEventHandler;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if(Animator)
            {
                Animator.AnimationEvent -= onAnimationEvent;
                Animator.AnimationEnd -= onAnimationEndedEventHandler;
            }

            Animator = null;
            BodyRenderer = null;
            Eye = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            m_footStompTimer = 0;
            m_footStompTimerTick = FootStompInitialDelay;

            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, OnWeaponHitEventHandler);
        }

		protected override void OnDisable()
        {
			base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, OnWeaponHitEventHandler);
        }

		//Maquina de estados
		protected override void compute(float deltaTime)
        {
            m_attackTimer += deltaTime;
            m_footStompTimer += deltaTime;

            if (!Actor.IsDizzy)
            {
                Rect attackRange = Math.ConvertFromLocalToWorldSpace(m_transform, MeleeWeaponRange);
                Bounds targetWeaponBounds = InSceneSingleton<GameManager>.Singleton.EnemyTarget.MainWeaponHitCollider.Bounds;
                // Builds a Rect from the minimum corner of the target's weapon bounds. For
                // example, center (4, 2) and size (2, 1) give x 3, y 1.5, width 2 and height 1.
                Rect targetWeaponRange = new Rect(targetWeaponBounds.center.x - (targetWeaponBounds.size.x / 2), targetWeaponBounds.center.y - (targetWeaponBounds.size.y / 2), targetWeaponBounds.size.x, targetWeaponBounds.size.y);
                bool canDamageTarget = attackRange.Overlaps(targetWeaponRange);

                if(!Actor.MeleeWeapon.IsAttacking && !Actor.StunningWeapon.IsAttacking)
                {
                    // Faces the target on every frame in which no attack is running.
                    LookingToTheRight = InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x > Position.x;

                    if (!m_runAnimationStarted && canDamageTarget && Actor.IsGrounded)
                    {
                        Actor.EndMovement();

                        if (m_attackTimer > m_attackTimerTick || (m_hasLastAttackPosition && Vector3.Distance(m_lastAttackPosition, Position) > 1.0f))
                        {
                            m_attackTimer = 0;
                            // The next delay is a float between MeleeWeaponMinDelay and
                            // MeleeWeaponMaxDelay, which is 2.5 to 3 seconds by default.
                            m_attackTimerTick = UnityEngine.Random.Range(MeleeWeaponMinDelay, MeleeWeaponMaxDelay);
                            m_hasLastAttackPosition = true;
                            m_lastAttackPosition = Position;
                            Actor.MeleeWeapon.Use();
                        }
                    }
                    else
                    {
                        // Stomps only when the target is out of melee reach, both actors are
                        // grounded, the stomp timer is past its tick and the body is on screen.
                        if(!m_runAnimationStarted && Actor.IsGrounded && Player.Singleton.IsGrounded && m_footStompTimer > m_footStompTimerTick && BodyRenderer.IsVisibleByMainCamera)
                        {
                            m_footStompTimer = 0;
                            m_footStompTimerTick = UnityEngine.Random.Range(FootStompMinDelay, FootStompMaxDelay);
                            Actor.StunningWeapon.Use();
                            // Returns so the actor neither turns nor moves on the frame it stomps.
                            return;
                        }

                        if(m_turnToTarget)
                        {
                            LookingToTheRight = InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x > Position.x;
                            m_turnToTarget = false;
                        }

                        if(Actor.IsMoving)
                        {
                            Move();
                        }
                    }
                }
            }
        }

        #region Handlers

        private void OnWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent e = args.Event as WeaponHitEvent;

            if(e.Target == Actor)
            {
                m_turnToTarget = true;
            }
        }

        private void onAnimationEndedEventHandler(TrackEntry trackEntry)
        {
            if(trackEntry.Animation.Name == "OK_run")
            {
                // The end of the run animation stops movement and releases a blocking count only
                // while the flag is set.
                if(m_runAnimationStarted)
                {
                    Actor.EndMovement();
                    --Animator.BlockingAnimationCount;
                    m_runAnimationStarted = false;
                }
            }
        }

        private void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
        {
            // Any other animation event name is ignored.
            if(e.Data.Name == EVENT_START_MOVING)
            {
                Actor.StartMovement();
            }
            else if(e.Data.Name == EVENT_END_MOVING)
            {
                Actor.EndMovement();
            }
        }

        #endregion
    }
}
