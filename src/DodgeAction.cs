/*
 * Runs a dodge for a movable actor. Its start events are, in order: an optional checking
 * action-point change, the dodge start, and an optional real action-point change. Both optional
 * events are queued only when ActionPointsCost is above zero, and both carry its negation.
 * Starting ends the target's current movement and registers validators that cancel hits, life
 * loss, weapon hits, unforced aegis changes, attacks, attack preparations, jumps and movement
 * aimed at the target, plus every nebula change when the target is Pankapu. An aegis change on the
 * target at Condition priority stops the dodge.
 */
namespace Pankapu
{
	public class DodgeAction : AbstractAction
	{
        //-------------------------------------------------------------------------
        #region Private & Protected Attributes
        private ActionPointsChangeEvent m_actionPointsCheck = new ActionPointsChangeEvent();
        private DodgeStartEvent m_dodgeStartEvent = new DodgeStartEvent();
        private DodgeEndEvent m_dodgeEndEvent = new DodgeEndEvent();
        private ActionPointsChangeEvent m_actionPoints = new ActionPointsChangeEvent();
        #endregion

        //-------------------------------------------------------------------------
        #region Properties
        public override EActionType Type { get { return EActionType.Dodge; } }
        public override bool IsInstant { get { return false; } }

        /// <summary>
        /// Set only in the constructor. StartImpl calls EndMovement on it and reads its ActorID, so
        /// it must not be null.
        /// </summary>
        public MovableActor Target { get; private set; }

        public bool GoForward { get; set; }
        public int ActionPointsCost { get; set; }
        #endregion

        //-------------------------------------------------------------------------
        #region Constructors
        public DodgeAction(MovableActor target)
		{
            Target = target;
        }
		#endregion

        //-------------------------------------------------------------------------
        #region IInstantAction Members
        protected override void CreateStartEvents ()
		{
			base.CreateStartEvents ();

            if (ActionPointsCost > 0)
            {
                // A cost of 3 gives a modifier of -3, added to the target's own action points.
                // With a cost of 0 or below, neither action-point event is queued.
                m_actionPointsCheck.BaseModifier = -ActionPointsCost;
                m_actionPointsCheck.Operation = EOperationType.Add;
                m_actionPointsCheck.Source = Target;
                m_actionPointsCheck.Target = Target;
                m_actionPointsCheck.Reason = EFeatureChangeReason.Dodge;
                // This first copy differs from the one queued after the dodge start only in having
                // IsChecking set to true.
                m_actionPointsCheck.IsChecking = true;

                StartEvents.Add(m_actionPointsCheck);
            }

            m_dodgeStartEvent.Actor = Target;
            m_dodgeStartEvent.GoForward = GoForward;

            StartEvents.Add(m_dodgeStartEvent);

            if (ActionPointsCost > 0)
            {
                m_actionPoints.BaseModifier = -ActionPointsCost;
                m_actionPoints.Operation = EOperationType.Add;
                m_actionPoints.Source = Target;
                m_actionPoints.Target = Target;
                m_actionPoints.Reason = EFeatureChangeReason.Dodge;

                StartEvents.Add(m_actionPoints);
            }
		}

		protected override void CreateStopEvents ()
		{
			base.CreateStopEvents ();

            m_dodgeEndEvent.Actor = Target;
            m_dodgeEndEvent.GoForward = GoForward;

            StopEvents.Add(m_dodgeEndEvent);
        }
		
		protected override void StartImpl ()
		{
			base.StartImpl ();

			// Ends the target's current movement before the MovementStart validator is added; that
			// validator then cancels new movement by the target until the dodge stops.
			Target.EndMovement();

            // ActorHit
            EventDispatcher.Singleton.addEventHandler(EEventType.ActorHit, EventDispatcher.EPriority.Validator, OnActorHitEventHandler);

            // LifePointsChange
            EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Validator, OnLifePointsChangeEventHandler);

            // WeaponHit
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Validator, OnWeaponHitEventHandler);

            // AegisChangeStart
            EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Validator, OnAegisChangeStartEventhHandler);
            // The same handler is registered twice. It tells the two registrations apart by
            // args.Priority: it cancels at Validator priority and stops the dodge at Condition
            // priority.
            EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Condition, OnAegisChangeStartEventhHandler);

            // AttackStart
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Validator, OnAttackStartEventHandler);

            // AttackPreparationStart
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Validator, OnAttackPreparationStartEventHandler);
			
			EventDispatcher.Singleton.addEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Validator, OnJumpStartEventHandler);

			EventDispatcher.Singleton.addEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Validator, OnMovementStartEventHandler);

            // The nebula handler is added only when the target is Pankapu. StopImpl repeats the
            // same test, so add and remove stay matched as long as ActorID does not change in
            // between.
            if (Target.ActorID == EActorID.Pankapu)
            {
                EventDispatcher.Singleton.addEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Validator, OnNebulaChangeEventHandler);
            }
        }
		
		protected override void StopImpl ()
		{
			base.StopImpl ();

            // ActorHit
            EventDispatcher.Singleton.removeEventHandler(EEventType.ActorHit, EventDispatcher.EPriority.Validator, OnActorHitEventHandler);

			// LifePointsChange
			EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Validator, OnLifePointsChangeEventHandler);

			// WeaponHit
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Validator, OnWeaponHitEventHandler);

            // AegisChangeStart
            EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Validator,OnAegisChangeStartEventhHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Condition,OnAegisChangeStartEventhHandler);

            // AttackStart
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Validator, OnAttackStartEventHandler);

            // AttackPreparationStart
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Validator, OnAttackPreparationStartEventHandler);
			
			EventDispatcher.Singleton.removeEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Validator, OnJumpStartEventHandler);

			EventDispatcher.Singleton.removeEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Validator, OnMovementStartEventHandler);
			
			if (Target.ActorID == EActorID.Pankapu)
            {
                EventDispatcher.Singleton.removeEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Validator, OnNebulaChangeEventHandler);
            }
		}
        #endregion

        //-------------------------------------------------------------------------
        #region Events Handlers
        private void OnActorHitEventHandler(PankapuEventArgs args)
        {
            ActorHitEvent actorHit = args.Event as ActorHitEvent;

            // Cancels the whole hit event if the target is any of its actors, which also drops the
            // hit for every other actor listed in it.
            if (actorHit.Actors.Contains(Target))
            {
                actorHit.IsCancelled = true;
            }
        }

        private void OnLifePointsChangeEventHandler(PankapuEventArgs args)
		{
			LifePointsChangeEvent lifePointsChange = args.Event as LifePointsChangeEvent;
			
			// Only losses (a negative Modifier) to the target are cancelled. Gains pass through,
			// as do losses with reason Anima, Suicide, ThreatClear, Crushed or Quicksand. Target
			// is compared with object.Equals rather than ==.
			if(((object)Target).Equals (lifePointsChange.Target) && lifePointsChange.Modifier < 0 && lifePointsChange.Reason != EFeatureChangeReason.Anima && lifePointsChange.Reason != EFeatureChangeReason.Suicide &&
            lifePointsChange.Reason != EFeatureChangeReason.ThreatClear && lifePointsChange.Reason != EFeatureChangeReason.Crushed && lifePointsChange.Reason != EFeatureChangeReason.Quicksand)
			{
				// LaserWall damage is not cancelled by dodging.
				if (lifePointsChange.Reason == EFeatureChangeReason.LethalZone)
				{
					// With LethalZone as the reason, the source is cast to LethalZone and read, so
					// such events must carry a LethalZone source. Other lethal zone types fall
					// through and are cancelled.
					LethalZone zone = lifePointsChange.Source as LethalZone;
                    if (zone.LethalZoneType == LethalZone.ELethalZoneType.LaserWall)
                    {
                        return;
                    }
                }
                lifePointsChange.IsCancelled = true;
			}
		}
		
		private void OnWeaponHitEventHandler(PankapuEventArgs args)
		{
			WeaponHitEvent weaponHit = args.Event as WeaponHitEvent;
			if(this.Target == weaponHit.Target)
			{
				weaponHit.IsCancelled = true;
			}
		}
		
		private void OnAegisChangeStartEventhHandler(PankapuEventArgs args)
		{
			AegisChangeStartEvent attackAreaEnterEvent = args.Event as AegisChangeStartEvent;
			if(this.Target == attackAreaEnterEvent.Target)
			{
				switch(args.Priority)
				{
					case EventDispatcher.EPriority.Validator:
                        // At Validator priority, only unforced changes are cancelled; forced ones
                        // are left alone.
                        if (!attackAreaEnterEvent.IsForced)
                        {
                            attackAreaEnterEvent.IsCancelled = true;
                        }
						break;
					// At Condition priority, an aegis change reaching the target ends the dodge.
					case EventDispatcher.EPriority.Condition:
						Stop ();
						break;
				}
			}
		}
		#endregion
		
		//-------------------------------------------------------------------------
		private void OnAttackStartEventHandler(PankapuEventArgs args)
		{
			AttackStartEvent attackStart = args.Event as AttackStartEvent;
			// Attacks are matched by the weapon's owner, so AttackStart events must carry a
			// weapon.
			if(this.Target == attackStart.Weapon.Owner)
			{
				attackStart.IsCancelled = true;
			}
		}
		
		private void OnAttackPreparationStartEventHandler(PankapuEventArgs args)
		{
			AttackPreparationStartEvent attackPreparationStart = args.Event as AttackPreparationStartEvent;
			if(this.Target == attackPreparationStart.Weapon.Owner)
			{
				attackPreparationStart.IsCancelled = true;
			}
		}
		
		//-------------------------------------------------------------------------
		private void OnJumpStartEventHandler (PankapuEventArgs args)
		{
			JumpStartEvent jumpStart = args.Event as JumpStartEvent;
            if (Target == jumpStart.Target)
            {
                jumpStart.IsCancelled = true;
            }
		}

		private void OnMovementStartEventHandler (PankapuEventArgs args)
		{
			MovementStartEvent movementStartEvent = args.Event as MovementStartEvent;
            if (Target == movementStartEvent.Target)
            {
                movementStartEvent.IsCancelled = true;
            }
		}

		private void OnNebulaChangeEventHandler(PankapuEventArgs args)
		{
			NebulaChangeEvent nebulaChangeEvent = args.Event as NebulaChangeEvent;
            // Every nebula change is cancelled, whatever its target, while a Pankapu dodge is
            // running.
            nebulaChangeEvent.IsCancelled = true;
        }
	}
}
