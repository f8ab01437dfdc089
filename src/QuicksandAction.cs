/*
 * Lasting, pooled action for an element caught in quicksand: starting it raises a
 * QuicksandEnterEvent and stopping it a QuicksandExitEvent, both naming the same target and
 * quicksand.
 */
namespace Pankapu
{
	/// <summary>
	/// Keeps Target in the quicksand Source from Start to Stop.
	/// </summary>
	public class QuicksandAction : PooledAbstractAction
	{
		//-------------------------------------------------------------------------
		private QuicksandEnterEvent m_startEvent = new QuicksandEnterEvent();
		private QuicksandExitEvent m_stopEvent = new QuicksandExitEvent();

		//-------------------------------------------------------------------------
		#region Properties
		public override EActionType Type { get { return EActionType.Quicksand; } }
		/// <summary>
		/// Not instant, so the action stays running between the enter and exit events.
		/// </summary>
		public override bool IsInstant { get { return false; } }

		public IGroundedGameElement Target { get; set; }
		public Quicksand Source { get; set; }
		public float SpeedModifier { get; set; }
		#endregion

		//-------------------------------------------------------------------------
		#region Constructors
		public QuicksandAction()
		{
		}
		#endregion

		//-------------------------------------------------------------------------
		public override void InitializeVars()
		{
			Target = null;
			Source = null;
			SpeedModifier = 1;
		}

		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			m_startEvent.Target = Target;
			m_startEvent.Source = Source;

			StartEvents.Add(m_startEvent);
		}

		protected override void CreateStopEvents()
		{
			base.CreateStopEvents();

			// Target and Source are read again at stop time, so changing them while the action
			// runs changes what the exit event reports.
			m_stopEvent.Target = Target;
			m_stopEvent.Source = Source;

			StopEvents.Add(m_stopEvent);
		}
	}
}
