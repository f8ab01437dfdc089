namespace Pankapu
{
	/// <summary>
	/// Puts Target in State for Duration (until stopped when Duration is zero). It sends a
	/// StateChangeEvent adding the state when it starts and one removing it when it stops; the
	/// actor counts its states from these events.
	/// </summary>
	public abstract class StateAction : TimedAction
	{
		//-------------------------------------------------------------------------
		private StateChangeEvent m_addEvent = new StateChangeEvent();
		private StateChangeEvent m_removeEvent = new StateChangeEvent();

		//-------------------------------------------------------------------------
		#region Properties
		public override bool IsInstant { get { return false; } }

		public Actor Target { get; set; }
		/// <summary>
		/// What put Target in this state.
		/// </summary>
		public GameElement Source { get; set; }
		public abstract EState State { get; }
		#endregion

		//-------------------------------------------------------------------------
		public override void InitializeVars()
		{
			Target = null;
			Source = null;
			Duration = 0;
			TimeElapsed = 0;
			TickInterval = 0;
		}

		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			m_addEvent.Target = Target;
			m_addEvent.State = State;
			m_addEvent.Add = true;

			StartEvents.Add(m_addEvent);
		}

		protected override void CreateStopEvents()
		{
			base.CreateStopEvents();

			m_removeEvent.Target = Target;
			m_removeEvent.State = State;
			m_removeEvent.Add = false;

			StopEvents.Add(m_removeEvent);
		}
	}
}
