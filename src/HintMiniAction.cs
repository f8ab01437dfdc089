/*
 * Instant pooled action that opens a mini hint by sending a HintMiniOpenEvent, which HintMini
 * handles to show the hint's visual and description.
 */
namespace Pankapu
{
	/// <summary>
	/// Opens the mini hint Hint.
	/// </summary>
	public class HintMiniAction : PooledAbstractAction
	{
		//-------------------------------------------------------------------------
		private HintMiniOpenEvent m_startEvent = new HintMiniOpenEvent();

		//-------------------------------------------------------------------------
		#region Properties
		public override EActionType Type { get { return EActionType.HintMini; } }
		public override bool IsInstant { get { return true; } }

		public HintMiniData Hint { get; set; }
		#endregion

		//-------------------------------------------------------------------------
		#region Constructors
		public HintMiniAction()
		{
		}
		#endregion

		//-------------------------------------------------------------------------
		public override void InitializeVars()
		{
			Hint = null;
		}

		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			// HintMini reads this Hint's Visual without a null check, so Hint must be set before
			// the action starts; the reused event gets it anew each start.
			m_startEvent.Hint = Hint;

			StartEvents.Add(m_startEvent);
		}
	}
}
