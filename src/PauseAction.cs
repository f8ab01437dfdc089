namespace Pankapu
{
	/// <summary>
	/// Pauses the game for PauseType from Start to Stop: a PauseStartEvent when it starts and a
	/// PauseEndEvent when it stops. GameManager keeps the enabled pause types; a Pause type opens
	/// the book menu on FirstPage, and the menu stops the action when it closes.
	/// </summary>
	public class PauseAction : AbstractAction
	{
		//-------------------------------------------------------------------------
		private PauseStartEvent m_pauseStartEvent = new PauseStartEvent();
		private PauseEndEvent m_pauseEndEvent = new PauseEndEvent();

		//-------------------------------------------------------------------------
		#region Properties
		public override EActionType Type { get { return EActionType.Pause; } }
		public override bool IsInstant { get { return false; } }

		public EPauseType PauseType { get; set; }
		/// <summary>
		/// Book menu page opened by a Pause type; 0 lets the menu take its default page.
		/// </summary>
		public BookMenuPage.EIdentifier FirstPage { get; set; }
		#endregion

		//-------------------------------------------------------------------------
		#region Constructors
		public PauseAction()
		{
			PauseType = EPauseType.Pause;
		}
		#endregion

		//-------------------------------------------------------------------------
		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			m_pauseStartEvent.PauseType = PauseType;
			m_pauseStartEvent.FirstPage = FirstPage;

			StartEvents.Add(m_pauseStartEvent);
		}

		protected override void CreateStopEvents()
		{
			base.CreateStopEvents();

			// The end carries the type the pause started with, so only that pause bit is cleared.
			m_pauseEndEvent.PauseType = m_pauseStartEvent.PauseType;

			StopEvents.Add(m_pauseEndEvent);
		}
	}
}
