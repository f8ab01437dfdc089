/*
 * Long-running action that marks an external force zone as applied to a moving actor. Start and
 * stop dispatch the same reused event object, with Applied set to true and then false. When the
 * zone cancels jumps, the action listens for jump starts at validator priority while running and
 * cancels the ones made by its target.
 */
namespace Pankapu
{
	public class ActorApplyExternalForceZoneAction : PooledAbstractAction
	{
		#region PUBLIC VARS
		#endregion
		#region PROTECTED VARS
		/// <summary>
		/// Records whether the jump handler was actually added, so StopImpl removes it only in that
		/// case, even if Zone.CancelJump changed meanwhile.
		/// </summary>
		private bool m_hasJumpListener = false;
		private ActorExternalForceZoneApplyEvent m_event = new ActorExternalForceZoneApplyEvent();
		#endregion
		#region PUBLIC METHODS
		public ActorApplyExternalForceZoneAction() { }
		#endregion
		#region INTERFACE METHODS
		public override EActionType Type { get { return EActionType.ActorApplyExternalForceZone; } }
		public override bool IsInstant { get { return false; } }
		public MovableActor Target { get; set; }
		public AbstractExternalForceZone Zone { get; set; }
		public override void InitializeVars()
		{
			Target = null;
			Zone = null;
			m_hasJumpListener = false;
		}

		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			m_event.Target = Target;
			m_event.Zone = Zone;
			m_event.Applied = true;
			// If this start event is cancelled, the action never runs and no jump handler is
			// added.
			StartEvents.Add(m_event);
		}

		protected override void StartImpl()
		{
			base.StartImpl();

			if (Zone.CancelJump)
			{
				m_hasJumpListener = true;
				EventDispatcher.Singleton.addEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Validator, onJumpStartEventHandler);
			}
		}

		protected override void CreateStopEvents()
		{
			base.CreateStopEvents();

			m_event.Target = Target;
			m_event.Zone = Zone;
			m_event.Applied = false;
			StopEvents.Add(m_event);
		}

		protected override void StopImpl()
		{
			base.StopImpl();

			if (m_hasJumpListener)
			{
				m_hasJumpListener = false;
				EventDispatcher.Singleton.removeEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Validator, onJumpStartEventHandler);
			}
		}
		#endregion
		#region PRIVATE METHODS
		private void onJumpStartEventHandler(PankapuEventArgs args)
		{
			JumpStartEvent jumpStartEvt = args.Event as JumpStartEvent;
			// CancelJump is read again on each jump, so turning it off mid-run lets the target
			// jump without stopping the action.
			if (jumpStartEvt.Target == Target && Zone.CancelJump)
				jumpStartEvt.IsCancelled = true;
		}
		#endregion
	}
}
