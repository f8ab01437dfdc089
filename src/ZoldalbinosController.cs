/*
 * Drives a Zoldalbinos each frame while it is in game. Light seen by LightChecker starts a lit
 * dizziness action, and the lack of light stops it. When neither dizzy nor lit, the actor either
 * claws the enemy target or patrols and looks for it. An attack fires when the world-space
 * ClawRange overlaps the target's main weapon hit-collider box while the actor is grounded and not
 * attacking, at most once per random interval unless the actor has moved more than one unit since
 * its last attack. Otherwise it works out sight through facing, distance, a 60-degree cone and an
 * obstacle linecast. Sight makes it ignore patrol limits and stop rather than turn back. Weapon
 * hits queue a turn toward the target, and despawn stops the lit dizziness.
 */
using System;
using UnityEngine;

using Pankapu.Helper;

namespace Pankapu
{
    public class ZoldalbinosController : RunnerBasicController<Zoldalbinos>
    {
        #region Attributes

        public Transform Eye;
        public LayerMask ObstacleLayer;

        /// <summary>
        /// Local-space rectangle, converted to world space each frame before the overlap test.
        /// </summary>
        public Rect ClawRange;

        public LightChecker LightChecker;

        /// <summary>
        /// Largest distance from Eye to the center of the target's weapon collider that still
        /// counts as sight.
        /// </summary>
        public float VisionLength = 12.0f;

        /// <summary>
        /// Range for the random cooldown drawn after each attack.
        /// </summary>
        public float MinTimeBetweenAttack = 2.0f;
        public float MaxTimeBetweekAttack = 2.5f;

        /// <summary>
        /// Counts seconds since the last attack; it advances every frame, even when the actor is
        /// not in game.
        /// </summary>
        float m_attackTimer;
        float m_attackTimerTick;

        /// <summary>
        /// The position of the last attack lets the cooldown be skipped after the actor has moved.
        /// </summary>
        bool m_hasLastAttackPosition;
        Vector3 m_lastAttackPosition;

        bool m_isSeeingTarget;
        bool m_turnToTarget;

        /// <summary>
        /// Created once in Awake with reason Lit and DisableActorHit set to false, then started and
        /// stopped as the light changes.
        /// </summary>
        DizzinessAction m_litDizziness;

        #endregion // Attributes

        #region Variable Initialization

        protected override void initializeVars()
        {
            m_attackTimer = 0.0f;
            m_attackTimerTick = 0.0f;

            m_isSeeingTarget = false;
            m_turnToTarget = false;

            m_hasLastAttackPosition = false;
        }

        #endregion // Variables Initialization

        #region Unity Interface

        protected override void Awake()
        {
            base.Awake();

            m_litDizziness = new DizzinessAction();
            m_litDizziness.Target = Actor;
            m_litDizziness.Source = this;
            m_litDizziness.Reason = EDizzinessReason.Lit;
            m_litDizziness.DisableActorHit = false;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Eye = null;
            LightChecker = null;
            m_litDizziness = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            
            EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, OnDespawnStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, OnWeaponHitEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, OnDespawnStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, OnWeaponHitEventHandler);
        }

        protected override void compute(float deltaTime)
        {
            m_attackTimer += deltaTime;
            
            if(Actor.IsInGame)
            {
                    // Stop is called on every unlit frame and Start on every lit frame that is not
                    // already dizzy.
                    if(!LightChecker.IsLit)
                    {
                        m_litDizziness.Stop();
                    }

                    if(!Actor.IsDizzy)
                    {
                        if(LightChecker.IsLit)
                        {
                            m_litDizziness.Start();
                        }
                        else
                        {
                            Rect worldSpaceRange = m_transform.ConvertFromLocalToWorldSpace(ClawRange);

                            Bounds enemyWeaponBounds = InSceneSingleton<GameManager>.Singleton.EnemyTarget.MainWeaponHitCollider.Bounds;

                            // Turns the Bounds into a Rect by subtracting half its size from the
                            // center. Example: center (4,2), size (1,2) gives a rect from (3.5,1)
                            // with size 1x2.
                            Rect enemyWeaponRange = new Rect(enemyWeaponBounds.center.x - enemyWeaponBounds.size.x / 2.0f, enemyWeaponBounds.center.y - enemyWeaponBounds.size.y / 2.0f, enemyWeaponBounds.size.x, enemyWeaponBounds.size.y);

                            bool enemyInRange = worldSpaceRange.Overlaps(enemyWeaponRange);

                            if(!Actor.Weapon.IsAttacking)
                            {
                                if(enemyInRange && Actor.IsGrounded)
                                {
                                    // Movement ends on every in-range frame, even when the
                                    // cooldown blocks the attack.
                                    Actor.EndMovement();

                                    // The tick starts at 0, so the first in-range frame attacks at
                                    // once. Example: with a drawn tick of 2.3, the next attack
                                    // waits until the timer passes 2.3, unless the actor ends up
                                    // more than 1 unit from where it last attacked.
                                    if((m_attackTimer > m_attackTimerTick || (m_hasLastAttackPosition && Vector2.Distance(m_lastAttackPosition, Position) > 1.0f)))
                                    {
                                        m_attackTimer = 0;
                                        m_attackTimerTick = UnityEngine.Random.Range(MinTimeBetweenAttack, MaxTimeBetweekAttack);
                                        
                                        m_hasLastAttackPosition = true;
                                        m_lastAttackPosition = Position;
                                        
                                        Actor.Weapon.Use();
                                    }
                                }
                                else
                                {
                                    // The previous frame's sight result is kept to detect the
                                    // moment the target is lost.
                                    bool wasSeeingTarget = m_isSeeingTarget;

                                    if(m_turnToTarget)
                                    {
                                        LookingToTheRight = InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x > Position.x;
                                        m_turnToTarget = false;
                                    }

                                    // Facing check only. A target at exactly the same x never
                                    // counts as seen.
                                    m_isSeeingTarget = (InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x < Position.x && !LookingToTheRight) || (InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x > Position.x && LookingToTheRight);

                                    // On losing a target it saw last frame, the actor flips once
                                    // to face it and checks again.
                                    if(!m_isSeeingTarget && wasSeeingTarget)
                                    {
                                        LookingToTheRight = !LookingToTheRight;

                                        m_isSeeingTarget = (InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x < Position.x && !LookingToTheRight) || (InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x > Position.x && LookingToTheRight);
                                    }
                                    
                                    // Check the vision with the other agents
                                    if(m_isSeeingTarget)
                                    {
                                        // Check the vision length
                                        

                                        Vector3 viewVector = enemyWeaponBounds.center - Eye.position;
                                        m_isSeeingTarget = viewVector.magnitude <= VisionLength;

                                        if(m_isSeeingTarget)
                                        {
                                            // Check the angle viewing
                                            m_isSeeingTarget = Vector3.Angle(viewVector, viewVector.x > 0 ? Vector3.right : Vector3.left) < 60.0f;

                                            if(m_isSeeingTarget)
                                            {
                                                // Check if there is any object between the eye and the target
                                                m_isSeeingTarget = !Physics2D.Linecast(Eye.position, enemyWeaponBounds.center, ObstacleLayer);
                                            }
                                        }
                                    }

                                    // While the target is seen, patrol limits are ignored and both
                                    // patrol flags are cleared by the property setter.
                                    IgnorePatrolLimits = m_isSeeingTarget;
                                    
                                    // A direction change is needed and the target is seen: the
                                    // actor stops instead of walking away. This holds for walls
                                    // and ledges too, because NeedToChangeDirection still counts
                                    // them.
                                    if(NeedToChangeDirection)
                                    {
                                        if(m_isSeeingTarget)
                                        {
                                            Behaviour.SpeedFactor = 0.0f;
                                            Actor.EndMovement();
                                        }
                                        else
                                        {
                                            Move();
                                        }
                                    }
                                    else
                                    {
                                        Move();
                                    }
                                }
                            }
                        }
                    }
            }
        }

        void OnDespawnStartEventHandler(PankapuEventArgs args)
        {
            DespawnStartEvent despawnStartEvent = args.Event as DespawnStartEvent;

            // Only this controller's own actor stops the lit dizziness.
            if(despawnStartEvent.Target == Actor)
            {
                // Stop dizziness
                m_litDizziness.Stop();
            }
        }

        void OnWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent weaponHitEvent = args.Event as WeaponHitEvent;

            // The queued turn is applied in compute on the next frame where the target is out of
            // claw range.
            if(weaponHitEvent.Target == Actor)
            {
                m_turnToTarget = true;
            }
        }

        #endregion // Unity Interface
    }
}
