/*
 * Base controller for ground enemies that walk back and forth. Move starts the actor's movement,
 * flips its facing when it is blocked, about to walk off a ledge, or past a patrol limit, and
 * writes a signed speed to the movement behaviour. Two flags track patrol-zone exits: the first
 * flip outside a limit marks the actor as heading back, and another flip before it returns marks
 * it as unable to return, after which limits no longer cause flips. Both flags clear on the
 * actor's SpawnStart and whenever IgnorePatrolLimits is set to true.
 */
using System;
using UnityEngine;


namespace Pankapu
{
    public abstract class RunnerBasicController<T> : ActorController where T : MovableActor
    {
        #region Attributes

        public GravityActorMovementBehaviour Behaviour;

        public Transform PatrolLeftLimit;
        public Transform PatrolRightLimit;

        /// <summary>
        /// Magnitude of the walking speed; Move adds the sign from the actor's facing.
        /// </summary>
        [NonSerialized]
        public float UnsignedSpeedFactor = 1.0f;

        bool m_goingBackToPatrolZone;
        bool m_unableToGoBackToPatrolZone;

        bool m_autoChangeDirection = true;
        bool m_ignorePatrolLimits;

        #endregion // Attributes

        #region Properties

        /// <summary>
        /// Returns null when Target is not a T.
        /// </summary>
        public T Actor
        {
            get { return Target as T; }
        }

        public bool IgnorePatrolLimits
        {
            get { return m_ignorePatrolLimits; }
            set
            {
                m_ignorePatrolLimits = value;

                if(m_ignorePatrolLimits)
                {
                    m_goingBackToPatrolZone = false;
                    m_unableToGoBackToPatrolZone = false;
                }
            }
        }

        #endregion // Properties

        #region Unity Interface

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Behaviour = null;
            PatrolLeftLimit = null;
            PatrolRightLimit = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Condition, OnSpawnStartEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Condition, OnSpawnStartEventHandler);
        }

        #endregion // Unity Interface

        #region Tools
        
        public bool AutoChangeDirection
        {
            get { return m_autoChangeDirection; }
            set { m_autoChangeDirection = value; }
        }
        
        /// <summary>
        /// The limit checks apply only to the side the actor faces, are skipped for null limits,
        /// and stop once the unable flag is set. A forward collision, or a ledge ahead while
        /// grounded, always counts. Example: facing right, right limit at x=10 and actor at x=10.5
        /// gives true.
        /// </summary>
        protected bool NeedToChangeDirection
        {
            get
            {
                return(LookingToTheRight && PatrolRightLimit != null && !IgnorePatrolLimits && Actor.Position.x > PatrolRightLimit.position.x && !m_unableToGoBackToPatrolZone)
                      || (!LookingToTheRight && PatrolLeftLimit != null && !IgnorePatrolLimits && Actor.Position.x < PatrolLeftLimit.position.x && !m_unableToGoBackToPatrolZone)
                      || (Behaviour.CollisionForward || (Actor.IsGrounded && Behaviour.WillFallForward));
            }
        }
        
        public void Move()
        {
            if(!Actor.IsSpawning)
            {
                if(!Actor.IsDead)
                {
                    if(!Actor.IsDizzy)
                    {
                        if(!Actor.IsMoving)
                        {
                            Actor.StartMovement();
                        }

                        if(Actor.IsMoving)
                        {
                            // Both a reason to turn and AutoChangeDirection are needed; otherwise
                            // the actor keeps walking into walls or off ledges.
                            if(NeedToChangeDirection && AutoChangeDirection)
                            {
                                // Try to get back to the patrol zone
                                if(!IgnorePatrolLimits)
                                {
                                    if(!m_goingBackToPatrolZone)
                                    { 
                                        // Example: facing right past the right limit, the first
                                        // flip sets going-back. If a wall forces another flip
                                        // before the zone is reached again, the else branch sets
                                        // the unable flag.
                                        m_goingBackToPatrolZone = (PatrolRightLimit != null && LookingToTheRight && Actor.Position.x > PatrolRightLimit.position.x) || (PatrolLeftLimit != null && !LookingToTheRight && Actor.Position.x < PatrolLeftLimit.position.x);
                                    }
                                    else
                                    {
                                        m_unableToGoBackToPatrolZone = true;
                                    }
                                }

                                LookingToTheRight = !LookingToTheRight;
                            }
                            else if(!IgnorePatrolLimits)
                            {
                                // Recomputed on every frame without a flip, so going-back clears
                                // once the actor is back between the limits.
                                m_goingBackToPatrolZone = (PatrolRightLimit != null && Actor.Position.x > PatrolRightLimit.position.x) || (PatrolLeftLimit != null && Actor.Position.x < PatrolLeftLimit.position.x);
                            }

                            // Example: a factor of 1.0 while facing left gives a speed of -1.0.
                            Behaviour.SpeedFactor = Actor.LookingToTheRight ? UnsignedSpeedFactor : -UnsignedSpeedFactor;
                        }
                        else
                        {
                            Behaviour.SpeedFactor = 0.0f;
                        }

                        return;
                    }
                }
            }

            // A spawning, dead or dizzy actor gets zero speed; its movement is not ended here.
            Behaviour.SpeedFactor = 0.0f;
        }
        
        #endregion // Tools

        #region Callbacks

        void OnSpawnStartEventHandler(PankapuEventArgs args)
        {
            SpawnStartEvent spawnStartEvent = args.Event as SpawnStartEvent;

            // Only this controller's own actor resets its patrol flags.
            if(spawnStartEvent.Target == Actor)
            {
                // Reset patrol zone status
                m_goingBackToPatrolZone = false;
                m_unableToGoBackToPatrolZone = false;
            }
        }

        #endregion // Callbacks
    }
}
