/*
 * Instant pooled action that opens a hint by sending one HintOpenEvent carrying Hint.
 */
namespace Pankapu
{
	/// <summary>
	/// Opens the hint Hint.
	/// </summary>
	public class HintAction : PooledAbstractAction
	{
		//-------------------------------------------------------------------------
		private HintOpenEvent m_startEvent = new HintOpenEvent();

		//-------------------------------------------------------------------------
		#region Properties
		public override EActionType Type { get { return EActionType.Hint; } }
		public override bool IsInstant { get { return true; } }

		public HintData Hint { get; set; }
		#endregion

		//-------------------------------------------------------------------------
		#region Constructors
		public HintAction()
		{
		}
		#endregion

		//-------------------------------------------------------------------------
		public override void InitializeVars()
		{
			// Clears the hint so a pooled action reused later does not open the previous one.
			Hint = null;
		}

		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			// The same event instance is reused on every start, so Hint is copied into it each
			// time.
			m_startEvent.Hint = Hint;

			StartEvents.Add(m_startEvent);
		}
	}
}
