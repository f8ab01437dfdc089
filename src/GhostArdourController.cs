/*
 * Decides each frame, in compute, whether a GhostArdour moves, turns, jumps, dodges or fires its
 * bow at GameManager's EnemyTarget. Three timers gate these choices: the attack timer arms
 * m_attack after a delay of visible time, the dizzy timer holds attacks for a while after
 * dizziness starts, and the movement reaction timer delays retreating from a close target.
 * AttackEnd events and the animator's comboStart event feed back into m_attack and the attack
 * timer. As a result, a combo runs hit by hit and then waits AttackDelay before the next one.
 */
using Spine;
using UnityEngine;

namespace Pankapu
{
    public class GhostArdourController : RunnerBasicController<GhostArdour>
    {
        public ActorAnimator Animator;
        public Renderer BodyRenderer;

        /// <summary>
        /// True while an attack is pending; it is cleared once the bow reports that it is
        /// attacking.
        /// </summary>
        private bool m_attack;
        private bool m_attackTimerEnabled;
        private float m_attackTimer;
        /// <summary>
        /// Length of the current attack wait: AttackFirstDelay after initializeVars, and
        /// AttackDelay after a combo or attack ends.
        /// </summary>
        private float m_attackTimerDuration;

        private bool m_dizzyTimerEnabled;
        private float m_dizzyTimer;

        private bool m_movementReactionTimerEnabled;
        private float m_movementReactionTimer;

        public float AttackFirstDelay = 1;
        public float AttackDelay = 2;
        public float DizzyAttackDelay = 1;
        public float MovementReactionDuration = .2f;

        public float MaxDistance = 10;
        public float MinDistance = 4;

        protected override void Awake()
        {
            base.Awake();

            // The animator's comboStart event is what re-arms m_attack between combo hits.
            Animator.AnimationEvent += onAnimationEvent;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unity's null check, because the animator may already be destroyed when this teardown
            // runs.
            if (Animator)
            {
                Animator.AnimationEvent -= onAnimationEvent;
            }

            Animator = null;
            BodyRenderer = null;
        }

        protected override void initializeVars()
        {
            m_attack = false;
            m_attackTimerEnabled = true;
            m_attackTimer = 0;
            // With the defaults, the first shot waits just over 1 s of visible time; later waits
            // use AttackDelay.
            m_attackTimerDuration = AttackFirstDelay;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Condition, onDizzinessStartEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Condition, onDizzinessStartEventHandler);
        }

        protected override void compute(float deltaTime)
        {
            if (m_dizzyTimerEnabled)
            {
                m_dizzyTimer += deltaTime;
                // Once past DizzyAttackDelay the lock drops and attacks may resume; the counter is
                // reset only when dizziness starts again.
                if (m_dizzyTimer > DizzyAttackDelay)
                {
                    m_dizzyTimerEnabled = false;
                }
            }

            if (m_movementReactionTimerEnabled)
            {
                m_movementReactionTimer += deltaTime;
            }

            // The attack timer advances only while BodyRenderer is visible, so an off-screen ghost
            // never arms an attack.
            if (m_attackTimerEnabled && BodyRenderer.isVisible)
            {
                m_attackTimer += deltaTime;
                if (m_attackTimer > m_attackTimerDuration)
                {
                    m_attackTimerEnabled = false;
                    m_attack = true;
                }
            }

            Actor target = GameManager.Singleton.EnemyTarget;

            // The bow follows this frame's grounded state, and both the jump check and the fire
            // step use its position.
            ComboWeapon bow = Actor.IsGrounded ? Actor.GroundBow : Actor.AirBow;

            // When an attack is ready, the grounds of Target and target differ, and target stands
            // above the bow but less than one jump height higher, the actor jumps and stops
            // walking.
            if (m_attack && Target.IsGrounded && target.Ground != Target.Ground)
            {
                if (target.Position.y > bow.Position.y)
                {
                    if (target.Position.y < bow.Position.y + Behaviour.AppliedJumpHeight)
                    {
                        Actor.StartJump(true);

                        Actor.EndMovement();
                    }
                }
            }

            // Movement is decided only when neither bow is attacking and the actor is grounded,
            // not jumping and not dodging.
            if (!Actor.GroundBow.IsAttacking && !Actor.AirBow.IsAttacking && Actor.IsGrounded && !Actor.IsJumping && !Actor.IsDodging)
            {
                // The close test uses full 2D distance, while the far test below uses only
                // horizontal distance. Between MinDistance and MaxDistance the ghost stands still
                // and faces the target.
                if (Vector2.Distance(target.Position, Position) < MinDistance)
                {
                    // The reaction timer starts only from standing still. It is reset only in the
                    // middle-distance branch, so once it has run out the ghost keeps retreating at
                    // once while the target stays close.
                    if (!m_movementReactionTimerEnabled && !Actor.IsMoving)
                    {
                        m_movementReactionTimerEnabled = true;
                        m_movementReactionTimer = 0;
                    }

                    if (m_movementReactionTimer > MovementReactionDuration || Actor.IsMoving)
                    {
                        bool flag = LookingToTheRight;
                        // To retreat, the ghost faces away from the target; flag holds the
                        // previous facing.
                        LookingToTheRight = target.Position.x < Position.x;

                        // If the facing did not change, the ghost walks away, or stops and dodges
                        // when a drop or wall is ahead. If the facing did change, it only stops
                        // this frame and moves on a later one.
                        if (LookingToTheRight == flag)
                        {
                            if (!Behaviour.WillFallForward && !Behaviour.CollisionForward)
                            {
                                if (!Actor.IsMoving)
                                {
                                    Actor.StartMovement();
                                }

                                Move();
                            }
                            else
                            {
                                Actor.EndMovement();

                                // This is rechecked after EndMovement, and the dodge goes forward
                                // only if neither blocker holds now.
                                bool goForward = !Behaviour.WillFallForward && !Behaviour.CollisionForward;

                                Actor.StartDodge(goForward);
                            }
                        }
                        else
                        {
                            Actor.EndMovement();
                        }
                    }
                }
                else if (Mathf.Abs(target.Position.x - Position.x) > MaxDistance)
                {
                    LookingToTheRight = target.Position.x > Position.x;

                    if (!Behaviour.WillFallForward && !Behaviour.CollisionForward)
                    {
                        if (!Actor.IsMoving)
                        {
                            Actor.StartMovement();
                        }

                        Move();
                    }
                    else
                    {
                        Actor.EndMovement();
                    }
                }
                else
                {
                    m_movementReactionTimerEnabled = false;

                    Actor.EndMovement();

                    LookingToTheRight = target.Position.x > Position.x;
                }
            }

            if (!Actor.IsMoving && !Actor.IsDodging)
            {
                // Fire only while standing and not dodging, when the bow's height lies inside the
                // vertical span of the target's MainWeaponHitCollider, an attack is pending and no
                // dizzy lock is active.
                if (target.MainWeaponHitCollider.Bounds.min.y < bow.Position.y
                && target.MainWeaponHitCollider.Bounds.max.y > bow.Position.y
                && m_attack
                && !m_dizzyTimerEnabled)
                {
                    // On the final combo hit the timer is re-armed with AttackDelay before firing,
                    // so comboStart cannot set m_attack again after that hit. The final hit is
                    // index MaxCombo - 1, which is 2 when MaxCombo is 3.
                    if (bow.CurrentComboIndex == bow.MaxCombo - 1)
                    {
                        m_attackTimerEnabled = true;
                        m_attackTimer = 0;
                        m_attackTimerDuration = AttackDelay;
                    }

                    bow.Use();

                    // If Use did not start an attack, m_attack stays true and the shot is retried
                    // next frame.
                    m_attack = !bow.IsAttacking;
                }
            }
        }

        private void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
        {
            // Between combo hits, comboStart re-arms the attack; while the attack timer runs, the
            // event is ignored.
            if (e.Data.Name == "comboStart" && !m_attackTimerEnabled)
            {
                m_attack = true;
            }
        }

        private void onAttackEndEventHandler(PankapuEventArgs args)
        {
            AttackEndEvent e = args.Event as AttackEndEvent;
            // When an attack of this actor ends with nothing pending and no timer running, the
            // next attack waits AttackDelay.
            if (e.Weapon.Owner == Actor && !m_attack && !m_attackTimerEnabled)
            {
                m_attackTimerEnabled = true;
                m_attackTimer = 0;
                m_attackTimerDuration = AttackDelay;
            }
        }

        private void onDizzinessStartEventHandler(PankapuEventArgs args)
        {
            DizzinnessStartEvent e = args.Event as DizzinnessStartEvent;
            // Dizziness on Target, not on this actor, starts the lock that holds attacks for
            // DizzyAttackDelay.
            if (Target == e.Actor)
            {
                m_dizzyTimerEnabled = true;
                m_dizzyTimer = 0;
            }
        }
    }
}
