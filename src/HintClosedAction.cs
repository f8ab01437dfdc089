/*
 * Instant pooled action that reports closed hints by sending a HintClosedEvent, which carries no
 * data.
 */
namespace Pankapu
{
	/// <summary>
	/// Tells that the hints shown were closed.
	/// </summary>
	public class HintClosedAction : PooledAbstractAction
	{
		//-------------------------------------------------------------------------
		private HintClosedEvent m_startEvent = new HintClosedEvent();

		//-------------------------------------------------------------------------
		#region Properties
		public override EActionType Type { get { return EActionType.HintClosed; } }
		public override bool IsInstant { get { return true; } }
		#endregion

		//-------------------------------------------------------------------------
		#region Constructors
		public HintClosedAction()
		{
		}
		#endregion

		//-------------------------------------------------------------------------
		public override void InitializeVars()
		{
		}

		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			// One event instance, made with the action, is added on every start; it holds no
			// properties, so nothing needs setting before it goes out.
			StartEvents.Add(m_startEvent);
		}
	}
}
