using System;
using UnityEngine;
using Pankapu;

namespace Pankapu
{
    public class UpakiShooterController : ActorController
    {
        #region Attributes

        #region Protected

        public FlyingActorBehaviour Behaviour;

        private UpakiShooter m_actor;

        private bool m_pauseBetweenAttackTimerEnabled;
        private float m_pauseBetweenAttackTimer;
        private float m_pauseBetweenAttackTimerDuration;

        private bool m_turnToTarget;

        private bool m_verticalFactorBeforeStopMovingSetted;
        private float m_verticalFactorBeforeStopMoving;

        #endregion

        #region Public

        public Rect PatrolZone = new Rect(0f, 0f, 8f, 1f);
        /// <summary>
        /// Relative to its transform
        /// </summary>
        public Rect WeaponRange = new Rect(0f, 0f, 5f, 5f);

        public float AttackMinDelay = 2.5f;
        public float AttackMaxDelay = 3f;

        #endregion

        public UpakiShooterController()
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
            m_pauseBetweenAttackTimerEnabled = false;
            m_pauseBetweenAttackTimer = 0f;
            m_pauseBetweenAttackTimerDuration = 0f;

            m_turnToTarget = false;

            m_verticalFactorBeforeStopMovingSetted = false;
            m_verticalFactorBeforeStopMoving = 1f;
        }

        protected override void Awake()
        {
            base.Awake();

            m_actor = Target as UpakiShooter;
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
            // Check attack delay
            if (m_pauseBetweenAttackTimerEnabled)
            {
                m_pauseBetweenAttackTimer += deltaTime;

                if (m_pauseBetweenAttackTimer >= m_pauseBetweenAttackTimerDuration)
                {
                    m_pauseBetweenAttackTimerEnabled = false;
                }
            }

            // Check if can attack
            if (!m_pauseBetweenAttackTimerEnabled && InSceneSingleton<GameManager>.Singleton.EnemyTarget.HasSpawned)
            {
                Rect _weaponRange = Helper.Math.ConvertFromLocalToWorldSpace(m_transform, WeaponRange, true);
                Bounds _targetBounds = InSceneSingleton<GameManager>.Singleton.EnemyTarget.MainWeaponHitCollider.Bounds;
                Rect _targetRect = new Rect(_targetBounds.center.x - _targetBounds.size.x / 2f, _targetBounds.center.y - _targetBounds.size.y / 2f, _targetBounds.size.x, _targetBounds.size.y);

                // In collider range
                if (_weaponRange.Overlaps(_targetRect) && !m_pauseBetweenAttackTimerEnabled)
                {
                    // Start attack
                    m_actor.Weapon.Use();

                    // Begin delay
                    m_pauseBetweenAttackTimer = 0f;
                    m_pauseBetweenAttackTimerDuration = UnityEngine.Random.Range(AttackMinDelay, AttackMaxDelay);
                    m_pauseBetweenAttackTimerEnabled = true;
                }
            }

            // Check if needed to start moving
            if (!m_actor.Weapon.IsAttacking && !m_actor.IsMoving)
            {
                m_actor.StartMovement();
            }

            // For each moving mode
            if (m_actor.IsMoving)
            {
                // Turn to target
                if (m_turnToTarget)
                {
                    m_actor.SetOrientation(InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x > Position.x);
                    m_turnToTarget = false;
                }

                // Turn around
                if ((m_actor.Position.x < WorldPatrolZone.min.x && !LookingToTheRight) || 
                    (m_actor.Position.x > WorldPatrolZone.max.x && LookingToTheRight))
                {
                    m_actor.SetOrientation(!LookingToTheRight);
                }

                // Switch vertical direction
                bool switchVerticalFactor;
                if ((m_actor.Position.y < WorldPatrolZone.min.y && Behaviour.SpeedFactor.y < 0f) ||
                    (m_actor.Position.y > WorldPatrolZone.max.y && Behaviour.SpeedFactor.y > 0f))
                {
                    switchVerticalFactor = true;
                }
                else
                {
                    switchVerticalFactor = false;
                }

                // Set speed factor
                m_verticalFactorBeforeStopMovingSetted = false;
                Behaviour.SpeedFactor = new Vector2(m_actor.LookingToTheRight ? 1f : -1f, Behaviour.SpeedFactor.y == 0f ? m_verticalFactorBeforeStopMoving : (switchVerticalFactor ? -Behaviour.SpeedFactor.y : Behaviour.SpeedFactor.y));
            }
            else
            {
                // Save computed speed factor
                if (!m_verticalFactorBeforeStopMovingSetted)
                {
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
                m_turnToTarget = true;
            }

        }

        #region OnDrawGizmos

#if UNITY_EDITOR

        protected override void OnDrawGizmosSelected()
        {
            base.OnDrawGizmosSelected();

            if (m_drawGizmos)
            {
                // Patrol Zone
                Gizmos.color = Color.Lerp(Color.yellow, Color.white, 0.5f);
                Rect _patrolZone = Helper.Math.ConvertFromLocalToWorldSpace(transform, PatrolZone, true);
                Gizmos.DrawLine(new Vector3(_patrolZone.min.x, _patrolZone.max.y, 0f), new Vector3(_patrolZone.max.x, _patrolZone.max.y, 0f));
                Gizmos.DrawLine(new Vector3(_patrolZone.min.x, _patrolZone.max.y, 0f), new Vector3(_patrolZone.min.x, _patrolZone.min.y, 0f));
                Gizmos.DrawLine(new Vector3(_patrolZone.max.x, _patrolZone.max.y, 0f), new Vector3(_patrolZone.max.x, _patrolZone.min.y, 0f));
                Gizmos.DrawLine(new Vector3(_patrolZone.min.x, _patrolZone.min.y, 0f), new Vector3(_patrolZone.max.x, _patrolZone.min.y, 0f));

                // Weapon Range
                Gizmos.color = Color.Lerp(Color.red, Color.white, 0.5f);
                Rect _weaponRange = Helper.Math.ConvertFromLocalToWorldSpace(transform, WeaponRange, true);
                Gizmos.DrawLine(new Vector3(_weaponRange.min.x, _weaponRange.max.y, 0f), new Vector3(_weaponRange.max.x, _weaponRange.max.y, 0f));
                Gizmos.DrawLine(new Vector3(_weaponRange.min.x, _weaponRange.max.y, 0f), new Vector3(_weaponRange.min.x, _weaponRange.min.y, 0f));
                Gizmos.DrawLine(new Vector3(_weaponRange.max.x, _weaponRange.max.y, 0f), new Vector3(_weaponRange.max.x, _weaponRange.min.y, 0f));
                Gizmos.DrawLine(new Vector3(_weaponRange.min.x, _weaponRange.min.y, 0f), new Vector3(_weaponRange.max.x, _weaponRange.min.y, 0f));
            }
        }

#endif

        #endregion

        #endregion
    }
}
