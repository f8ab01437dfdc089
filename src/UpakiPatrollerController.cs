/*
 * Steers a flying patroller on each compute tick. It starts movement whenever the actor is
 * stopped, and while moving sets Behaviour.SpeedFactor so the actor flies back and forth
 * horizontally and bobs vertically inside WorldPatrolZone. A WeaponHit on this actor sets a flag
 * that turns it toward the enemy target on the next moving tick. When movement stops, the vertical
 * factor is saved once and SpeedFactor is zeroed; the saved value is restored when movement
 * resumes.
 */
using UnityEngine;

namespace Pankapu
{
    public class UpakiPatrollerController : ActorController
    {
        #region Attributes

        #region Protected

        public FlyingActorBehaviour Behaviour;

        private UpakiPatroller m_actor;

        /// <summary>
        /// Set by OnWeaponHitEventHandler and cleared by compute once the turn is applied.
        /// </summary>
        private bool m_turnToTarget;

        private bool m_verticalFactorBeforeStopMovingSetted;
        /// <summary>
        /// Vertical factor to resume with after a stop. It starts at 1, so the first movement heads
        /// upward. The Setted flag makes only the first stopped tick save it.
        /// </summary>
        private float m_verticalFactorBeforeStopMoving;

        #endregion

        #region Public

        /// <summary>
        /// Local rect relative to the transform: by default 8 units wide and 1 tall from the local
        /// origin.
        /// </summary>
        public Rect PatrolZone = new Rect(0f, 0f, 8f, 1f);

        #endregion

        public UpakiPatrollerController()
        {
        }

        #endregion

        #region Properties

        /// Public

        public Rect WorldPatrolZone
        {
            get;
            protected set;
        }

        #endregion

        protected override void initializeVars()
        {
            m_turnToTarget = false;

            m_verticalFactorBeforeStopMovingSetted = false;
            m_verticalFactorBeforeStopMoving = 1f;
        }

        protected override void Awake()
        {
            base.Awake();

            m_actor = Target as UpakiPatroller;
            // Converted only once, so the zone stays where it was in world space at Awake even as
            // the actor moves.
            WorldPatrolZone = Helper.Math.ConvertFromLocalToWorldSpace(m_transform, PatrolZone, true);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            // Attributes
            Behaviour = null;

            m_actor = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, OnWeaponHitEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, OnWeaponHitEventHandler);
        }

        protected override void compute(float deltaTime)
        {
            // Check if needed to start moving
            if (!m_actor.IsMoving)
            {
                // IsMoving is checked again right after, so a movement that starts here is steered
                // in the same tick.
                m_actor.StartMovement();
            }

            // For each moving mode
            if (m_actor.IsMoving)
            {
                // Turn to target
                if (m_turnToTarget)
                {
                    // Faces right when the target's x is greater than the controller's x.
                    m_actor.SetOrientation(InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x > Position.x);
                    m_turnToTarget = false;
                }

                // Turn around
                if (m_actor.Position.x < WorldPatrolZone.min.x && !LookingToTheRight ||
                    m_actor.Position.x > WorldPatrolZone.max.x && LookingToTheRight)
                {
                    // Flips only when outside the zone and still heading further out. For example,
                    // with x below min.x and facing left, it turns right; once facing inward it is
                    // left alone until it is back inside.
                    m_actor.SetOrientation(!LookingToTheRight);
                }

                // Switch vertical direction
                bool switchVerticalFactor;
                // The same outward-only rule vertically prevents repeated flips at the edge. For
                // example, with y above max.y and factor 0.5, the factor becomes -0.5.
                if (m_actor.Position.y < WorldPatrolZone.min.y && Behaviour.SpeedFactor.y < 0f ||
                    m_actor.Position.y > WorldPatrolZone.max.y && Behaviour.SpeedFactor.y > 0f)
                {
                    switchVerticalFactor = true;
                }
                else
                {
                    switchVerticalFactor = false;
                }

                // Set speed factor
                m_verticalFactorBeforeStopMovingSetted = false;
                // X is 1 or -1 from the orientation. A zero y factor, as on the first tick or
                // after a stop, is replaced by the saved factor; otherwise y is negated or kept.
                Behaviour.SpeedFactor = new Vector2(m_actor.LookingToTheRight ? 1f : -1f, Behaviour.SpeedFactor.y == 0f ? m_verticalFactorBeforeStopMoving : (switchVerticalFactor ? -Behaviour.SpeedFactor.y : Behaviour.SpeedFactor.y));
            }
            else
            {
                // Save computed speed factor
                if (!m_verticalFactorBeforeStopMovingSetted)
                {
                    // A zero factor is saved as 1, so resumed movement always has vertical motion.
                    m_verticalFactorBeforeStopMoving = Behaviour.SpeedFactor.y == 0f ? 1f : Behaviour.SpeedFactor.y;

                    m_verticalFactorBeforeStopMovingSetted = true;
                }

                // Stop for a while
                Behaviour.SpeedFactor = new Vector2(0f, 0f);
            }
        }

        #region General Methods

        private void OnWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent _weaponHitEvent = args.Event as WeaponHitEvent;

            if (_weaponHitEvent.Target == m_actor)
            {
                // Only flags the turn; compute applies it on its next moving tick.
                m_turnToTarget = true;
            }
        }

        #endregion

    }
}
