/*
 * An instant pooled action: each start refills one event object, kept for the action's life, with
 * Target and Status and queues it among the start events.
 */
namespace Pankapu
{
	/// <summary>
	/// Turns the switch Target on or off; the switch may refuse it.
	/// </summary>
	public class SwitchStatusChangeAction : PooledAbstractAction
	{
		//-------------------------------------------------------------------------
		private SwitchStatusChangeEvent m_startEvent = new SwitchStatusChangeEvent();

		//-------------------------------------------------------------------------
		#region Properties
		public override EActionType Type { get { return EActionType.SwitchStatusChange; } }
		public override bool IsInstant { get { return true; } }

		public Switch Target { get; set; }
		public bool Status { get; set; }
		#endregion

		//-------------------------------------------------------------------------
		#region Constructors
		public SwitchStatusChangeAction()
		{
		}
		#endregion

		//-------------------------------------------------------------------------
		public override void InitializeVars()
		{
			// Clears what a previous use set, so a reused action starts with no switch and an off
			// status.
			Target = null;
			Status = false;
		}

		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			// The event instance is shared across starts, so it always holds the latest start's
			// values.
			m_startEvent.Target = Target;
			m_startEvent.NewStatus = Status;

			StartEvents.Add(m_startEvent);
		}
	}
}
