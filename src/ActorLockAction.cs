/*
 * Timed action that blocks chosen abilities of one target actor. While running it registers
 * validator-priority handlers that cancel the target's aegis change, attack, attack preparation,
 * block, dodge, jump and movement start events. Each lock flag defaults to true and decides which
 * handlers StartImpl adds and StopImpl removes. The flag setters add or remove the matching
 * handler immediately while the action runs, so the registered handlers keep following the flags.
 */
namespace Pankapu
{
	public class ActorLockAction<T> : TimedAction where T : Actor
	{
		#region PUBLIC VARS
		#endregion
		#region PRIVATE VARS
		/// <summary>
		/// Every lock starts true, so a new or reset action blocks all seven abilities unless a
		/// caller clears flags.
		/// </summary>
		private bool m_lockAegisChange = true;
		private bool m_lockAttack = true;
		private bool m_lockAttackPreparation = true;
		private bool m_lockBlock = true;
		private bool m_lockDodge = true;
		private bool m_lockJump = true;
		private bool m_lockMovement = true;
		#endregion
		#region PUBLIC METHODS
		public ActorLockAction() : base() { }
		#endregion
		#region INTERFACE METHODS
		public override EActionType Type { get { return EActionType.ActorLock; } }
		public bool LockAegisChange
		{
			get { return m_lockAegisChange; }
			set
			{
				// The old value is read before writing so a handler changes only on a real change.
				// Example: while running with the lock on, setting it to false removes the handler
				// once, and setting false again does nothing.
				bool oldValue = LockAegisChange;
				m_lockAegisChange = value;

				// When the action is not running, only the field changes; StartImpl reads it
				// later.
				if (IsRunning && oldValue != LockAegisChange)
				{
					if (LockAegisChange)
						EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Validator, OnAegisStartEventHandler);
					else
						EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Validator, OnAegisStartEventHandler);
				}
			}
		}
		public bool LockAttack
		{
			get { return m_lockAttack; }
			set
			{
				bool oldValue = LockAttack;
				m_lockAttack = value;

				if (IsRunning && oldValue != LockAttack)
				{
					// Attack starts are tied to the target through the weapon's owner rather than
					// a target field.
					if (LockAttack)
						EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Validator, OnAttackStartEventHandler);
					else
						EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Validator, OnAttackStartEventHandler);
				}
			}
		}
		public bool LockAttackPreparation
		{
			get { return m_lockAttackPreparation; }
			set
			{
				bool oldValue = LockAttackPreparation;
				m_lockAttackPreparation = value;

				if (IsRunning && oldValue != LockAttackPreparation)
				{
					// Attack preparation is matched through the weapon owner too.
					if (LockAttackPreparation)
						EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Validator, OnAttackPreparationStartEventHandler);
					else
						EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Validator, OnAttackPreparationStartEventHandler);
				}
			}
		}
		public bool LockBlock
		{
			get { return m_lockBlock; }
			set
			{
				bool oldValue = LockBlock;
				m_lockBlock = value;

				if (IsRunning && oldValue != LockBlock)
				{
					// Block starts are matched on the event's Actor field.
					if (LockBlock)
						EventDispatcher.Singleton.addEventHandler(EEventType.BlockStart, EventDispatcher.EPriority.Validator, OnBlockStartEventHandler);
					else
						EventDispatcher.Singleton.removeEventHandler(EEventType.BlockStart, EventDispatcher.EPriority.Validator, OnBlockStartEventHandler);
				}
			}
		}
		public bool LockDodge
		{
			get { return m_lockDodge; }
			set
			{
				bool oldValue = LockDodge;
				m_lockDodge = value;

				if (IsRunning && oldValue != LockDodge)
				{
					// Dodge starts are matched on the event's Actor field as well.
					if (LockDodge)
						EventDispatcher.Singleton.addEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Validator, OnDodgeStartEventHandler);
					else
						EventDispatcher.Singleton.removeEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Validator, OnDodgeStartEventHandler);
				}
			}
		}
		public bool LockJump 
		{ 
			get { return m_lockJump; }
			set
			{ 
				bool oldValue = LockJump; 
				m_lockJump = value;

				if (IsRunning && oldValue != LockJump)
				{
					// Jump starts are matched on the event's Target field.
					if (LockJump)
						EventDispatcher.Singleton.addEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Validator, OnJumpStartEventHandler);
					else
						EventDispatcher.Singleton.removeEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Validator, OnJumpStartEventHandler);
				}
			}
		}
		public bool LockMovement 
		{ 
			get { return m_lockMovement; }
			set
			{ 
				bool oldValue = LockMovement; 
				m_lockMovement = value;

				if (IsRunning && oldValue != LockMovement)
				{
					// Movement starts are matched on the event's Target field too.
					if (LockMovement)
						EventDispatcher.Singleton.addEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Validator, OnMovementStartEventHandler);
					else
						EventDispatcher.Singleton.removeEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Validator, OnMovementStartEventHandler);
				}
			}
		}
		/// <summary>
		/// Every handler compares this against its event's subject.
		/// </summary>
		public T Target { get; set; }
		#endregion
		#region PROTECTED VIRTUAL METHODS
		/// <summary>
		/// Writes the fields directly, bypassing the setters, so no handler is added or removed.
		/// The pool only reuses actions that are not running, so none are registered at that point.
		/// </summary>
		public override void InitializeVars()
		{
			m_lockAegisChange = true;
			m_lockAttack = true;
			m_lockAttackPreparation = true;
			m_lockBlock = true;
			m_lockDodge = true;
			m_lockJump = true;
			m_lockMovement = true;
			Target = null;
		}

		/// <summary>
		/// base.StartImpl first registers with ActionManager when needed; then one handler is added
		/// for each lock that is true.
		/// </summary>
		protected override void StartImpl()
		{
			base.StartImpl();

			if (LockAegisChange)
				EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Validator, OnAegisStartEventHandler);

			if (LockAttack)
				EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Validator, OnAttackStartEventHandler);

			if (LockAttackPreparation)
				EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Validator, OnAttackPreparationStartEventHandler);

			if (LockBlock)
				EventDispatcher.Singleton.addEventHandler(EEventType.BlockStart, EventDispatcher.EPriority.Validator, OnBlockStartEventHandler);

			if (LockDodge)
				EventDispatcher.Singleton.addEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Validator, OnDodgeStartEventHandler);

			if (LockJump)
				EventDispatcher.Singleton.addEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Validator, OnJumpStartEventHandler);

			if (LockMovement)
				EventDispatcher.Singleton.addEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Validator, OnMovementStartEventHandler);
		}

		/// <summary>
		/// Uses the current flag values. Because the setters keep registrations matched to the
		/// flags while running, this removes exactly the handlers that were added.
		/// </summary>
		protected override void StopImpl()
		{
			base.StopImpl();

			if (LockAegisChange)
				EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Validator, OnAegisStartEventHandler);

			if (LockAttack)
				EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Validator, OnAttackStartEventHandler);

			if (LockAttackPreparation)
				EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Validator, OnAttackPreparationStartEventHandler);

			if (LockBlock)
				EventDispatcher.Singleton.removeEventHandler(EEventType.BlockStart, EventDispatcher.EPriority.Validator, OnBlockStartEventHandler);

			if (LockDodge)
				EventDispatcher.Singleton.removeEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Validator, OnDodgeStartEventHandler);

			if (LockJump)
				EventDispatcher.Singleton.removeEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Validator, OnJumpStartEventHandler);

			if (LockMovement)
				EventDispatcher.Singleton.removeEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Validator, OnMovementStartEventHandler);
		}
		#endregion
		#region PRIVATE METHODS
		private void OnAegisStartEventHandler(PankapuEventArgs args)
		{
			AegisChangeStartEvent aegisChangeStartEvt = args.Event as AegisChangeStartEvent;
			// Forced aegis changes go through even while locked.
			if (Target == aegisChangeStartEvt.Target && !aegisChangeStartEvt.IsForced)
				aegisChangeStartEvt.IsCancelled = true;
		}

		private void OnAttackStartEventHandler(PankapuEventArgs args)
		{
			AttackStartEvent evt = args.Event as AttackStartEvent;
			if (Target == evt.Weapon.Owner)
				evt.IsCancelled = true;
		}

		private void OnAttackPreparationStartEventHandler(PankapuEventArgs args)
		{
			AttackPreparationStartEvent evt = args.Event as AttackPreparationStartEvent;
			if (Target == evt.Weapon.Owner)
				evt.IsCancelled = true;
		}

		private void OnBlockStartEventHandler(PankapuEventArgs args)
		{
			BlockStartEvent evt = args.Event as BlockStartEvent;
			if (Target == evt.Actor)
				evt.IsCancelled = true;
		}

		private void OnDodgeStartEventHandler(PankapuEventArgs args)
		{
			DodgeStartEvent evt = args.Event as DodgeStartEvent;
			if (Target == evt.Actor)
				evt.IsCancelled = true;
		}

		private void OnJumpStartEventHandler(PankapuEventArgs args)
		{
			JumpStartEvent evt = args.Event as JumpStartEvent;
			if (Target == evt.Target)
				evt.IsCancelled = true;
		}

		private void OnMovementStartEventHandler(PankapuEventArgs args)
		{
			MovementStartEvent evt = args.Event as MovementStartEvent;
			if (Target == evt.Target)
				evt.IsCancelled = true;
		}
		#endregion
	}
}
