/*
 * Runs a Shmup's decisions on each compute step. It uses the weapon when the weapon is idle, no
 * pause is running and the body is visible to the main camera; otherwise it starts movement. It
 * then sets the flight behaviour's horizontal speed factor from the facing direction. After each
 * AttackEnd for the actor's weapon, heard at condition priority while enabled, it starts a random
 * pause between AttackMinDelay and AttackMaxDelay before the next attack. ShmupThrowingWeapon
 * reads ShootMode to choose the projectile pattern.
 */
using UnityEngine;
using System;

namespace Pankapu
{
    public class ShmupController
        : ActorController
    {
        public enum EShootMode
        {
            Straight
            , Circle
            , Cone
        }

        #region Editor Members

        public EShootMode           ShootMode;
        public FlyingActorBehaviour Behaviour;
        public float                AttackMinDelay  = 2.5f;
        public float                AttackMaxDelay  = 3.0f;
        public RendererVisibility   BodyVisibility;
        public bool                 Immobile;

        #endregion

        #region Private Members

        private Shmup   m_actor;

        /// <summary>
        /// Pause state between attacks: the timer counts up from 0 toward a duration drawn at each
        /// attack end.
        /// </summary>
        private bool    m_pauseBetweenAttackTimerEnabled;
        private float   m_pauseBetweenAttackTimer;
        private float   m_pauseBetweenAttackTimerDuration;

        #endregion

        #region Methods

        protected override void initializeVars()
        {
            m_pauseBetweenAttackTimerEnabled    = false;
            m_pauseBetweenAttackTimer           = 0.0f;
            m_pauseBetweenAttackTimerDuration   = 0.0f;
        }
        protected override void Awake()
        {
            base.Awake();

            m_actor = Target as Shmup;
        }
        protected override void OnDestroy()
        {            
            base.OnDestroy();

            Behaviour = null;
            BodyVisibility = null;

            m_actor = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
        }
        
        protected override void compute(float deltaTime)
        {
            // The pause ends on the step where accumulated time reaches the duration; with the
            // defaults 2.5 and 3.0, a pause lasts between 2.5 and 3 seconds of steps.
            if (m_pauseBetweenAttackTimerEnabled)
            {
                m_pauseBetweenAttackTimer += deltaTime;
                if (m_pauseBetweenAttackTimer >= m_pauseBetweenAttackTimerDuration)
                {
                    m_pauseBetweenAttackTimerEnabled = false;
                }
            }

            // Attacking wins over moving. An actor that is off camera or pausing moves instead,
            // unless it is Immobile, already moving or still attacking.
            if (!m_actor.Weapon.IsAttacking && !m_pauseBetweenAttackTimerEnabled && BodyVisibility.IsVisibleByMainCamera)
            {
                m_actor.Weapon.Use();
            }
            else if (!Immobile && !m_actor.IsMoving && !m_actor.Weapon.IsAttacking)
            {
                m_actor.StartMovement();
            }

            if (m_actor.IsMoving)
            {
                // Only x is driven, +1 when facing right and -1 when facing left, keeping the
                // current y; a stopped actor gets zero on both axes.
                Behaviour.SpeedFactor = new Vector2((m_actor.LookingToTheRight ? 1f : -1f), Behaviour.SpeedFactor.y);
            }
            else
            {
                Behaviour.SpeedFactor = new Vector2(0f, 0f);
            }
        }

        private void onAttackEndEventHandler(PankapuEventArgs args)
        {
            AttackEndEvent evt = args.Event as AttackEndEvent;
            
            if (evt.Weapon == m_actor.Weapon)
            {
                m_pauseBetweenAttackTimer = 0f;
                m_pauseBetweenAttackTimerDuration = UnityEngine.Random.Range(AttackMinDelay, AttackMaxDelay);
                m_pauseBetweenAttackTimerEnabled = true;
            }
        }
        #endregion
    }
}
