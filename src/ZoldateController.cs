/*
 * Runs the per-frame behaviour of a Zoldate enemy from compute. While the actor is not dizzy and
 * not attacking, it stops and uses its weapon when ClawRange overlaps the target's weapon
 * collider. Otherwise it checks whether it can see the target, then moves. Seeing the target needs
 * four things: the target on the faced side, within VisionLength of Eye, under 60 degrees from
 * horizontal, and no ObstacleLayer collider on the line between them. Seeing the target lifts the
 * patrol limits, and a hit on the actor turns it toward the target.
 */
using UnityEngine;
using Pankapu.Helper;

namespace Pankapu 
{ 
    public class ZoldateController : RunnerBasicController<Zoldate> 
    {
        #region Inspector Variables

        public Transform Eye;
        public float VisionLength = 12.0f;
        public LayerMask ObstacleLayer;
        public Rect ClawRange;

        #endregion

        #region Private Variables

        private float m_attackTimer;
        private float m_attackTimerTick;
        private bool m_hasLastAttackPosition;
        private Vector3 m_lastAttackPosition;
        private bool m_isSeeingTarget;
        private bool m_turnToTarget;

        #endregion


        protected override void OnDestroy()
        {
            base.OnDestroy();

            Eye = null;
        }

        protected override void initializeVars()
        {
            m_attackTimer = 0;
            m_attackTimerTick = 0;
            m_isSeeingTarget = false;
            m_turnToTarget = false;
            m_hasLastAttackPosition = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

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

            if (!Actor.IsDizzy)
            {
                Rect attackRange = Math.ConvertFromLocalToWorldSpace(m_transform, ClawRange);
                Bounds targetWeaponBounds = InSceneSingleton<GameManager>.Singleton.EnemyTarget.MainWeaponHitCollider.Bounds;
                Rect targetWeaponRange = new Rect(targetWeaponBounds.center.x - (targetWeaponBounds.size.x / 2), targetWeaponBounds.center.y - (targetWeaponBounds.size.y / 2), targetWeaponBounds.size.x, targetWeaponBounds.size.y);
                bool canDamageTarget = attackRange.Overlaps(targetWeaponRange);

                if(!Actor.Weapon.IsAttacking)
                {
                    if (canDamageTarget && Actor.IsGrounded)
                    {
                        Actor.EndMovement();

                        // Attacks when the timer passes its tick, or when the actor has moved more
                        // than 1 unit since the last swing. The tick starts at 0, so the first
                        // chance attacks at once.
                        if (m_attackTimer > m_attackTimerTick || (m_hasLastAttackPosition && Vector3.Distance(m_lastAttackPosition, Position) > 1.0f))
                        {
                            m_attackTimer = 0;
                            // Fixed range: the next swing waits between 2.4 and 2.9 seconds.
                            m_attackTimerTick = UnityEngine.Random.Range(2.4f, 2.9f);
                            m_hasLastAttackPosition = true;
                            m_lastAttackPosition = Position;
                            Actor.Weapon.Use();
                        }
                    }
                    else
                    {
                        bool lastIsSeeingTarget = m_isSeeingTarget;
                        if(m_turnToTarget)
                        {
                            LookingToTheRight = InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x > Position.x;
                            m_turnToTarget = false;
                        }

                        m_isSeeingTarget = ((InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x < Position.x && !LookingToTheRight) ||
                                            (InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x > Position.x && LookingToTheRight));

                        // If the target is lost this frame after being seen the frame before, the
                        // facing flips and the test runs again, so a target passing behind turns
                        // the actor around.
                        if(!m_isSeeingTarget && lastIsSeeingTarget)
                        {
                            LookingToTheRight = !LookingToTheRight;
                            m_isSeeingTarget = ((InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x < Position.x && !LookingToTheRight) ||
                                                (InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x > Position.x && LookingToTheRight));
                        }

                        if(m_isSeeingTarget)
                        {
                            // Aims from Eye at the center of the target's weapon bounds, the same
                            // point the linecast uses.
                            Vector3 direction = targetWeaponBounds.center - Eye.position;

                            m_isSeeingTarget = direction.magnitude <= VisionLength;
                            if(m_isSeeingTarget)
                            {
                                // The angle is measured from the horizontal on the target's side.
                                // For example, direction (3, 4) gives about 53 degrees and passes,
                                // while (1, 2) gives about 63 and fails; an x of 0 is compared
                                // with left and gives 90.
                                m_isSeeingTarget = Vector3.Angle(direction, direction.x > 0 ? Vector3.right : Vector3.left) < 60;
                                if(m_isSeeingTarget)
                                {
                                    m_isSeeingTarget = !Physics2D.Linecast(Eye.position, targetWeaponBounds.center, ObstacleLayer);
                                }
                            }
                        }

                        IgnorePatrolLimits = m_isSeeingTarget;

                        // When the patrol calls for a turn while the target is seen, the actor
                        // stops in place instead of turning away.
                        if(NeedToChangeDirection && m_isSeeingTarget)
                        {
                            Behaviour.SpeedFactor = 0;
                            Actor.EndMovement();
                        }
                        else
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
                // Used on the next frame outside melee range, where the actor faces the target
                // once and the flag clears.
                m_turnToTarget = true;
            }
        }

        #endregion
    }
}
