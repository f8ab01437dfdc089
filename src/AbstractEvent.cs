namespace Pankapu
{
	/// <summary>
	/// Base of every game event sent through the EventDispatcher. Type selects the handlers that
	/// receive it; a handler may cancel it, which stops its dispatch and fails the sending action.
	/// </summary>
	public abstract class AbstractEvent
	{
		#region Constructors    //==================================

		protected AbstractEvent(EEventType type)
		{
			Type = type;
		}
		#endregion
		#region Methods : public    //===================================

		/// <summary>
		/// Resets the per-dispatch flags before the event is thrown again. IsChecking is kept: a
		/// sender marks its check events before starting.
		/// </summary>
		public virtual void InitializeExecutionVars()
		{
			IsCancelled = false;
		}
		#endregion
		#region Private variables    //==========================

		private AbstractAction m_action;
		#endregion
		#region Properties    //==========================

		public EEventType Type { get; private set; }
		/// <summary>
		/// The action that threw this event, set by AbstractAction right before the dispatch.
		/// Setting it clears IsCancelled, since stop events are thrown again without being
		/// initialized: a stop refused once can succeed later.
		/// </summary>
		public AbstractAction Action
		{
			get { return m_action; }
			set
			{
				m_action = value;
				IsCancelled = false;
			}
		}
		public bool IsCancelled { get; set; }
		/// <summary>
		/// A checking event only goes through the layers up to Validator.
		/// </summary>
		public bool IsChecking { get; set; }
		#endregion
	}
}
