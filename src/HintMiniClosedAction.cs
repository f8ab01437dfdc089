namespace Pankapu
{
	/// <summary>
	/// Instant action that sends a HintMiniClosedEvent; the MiniHint cutscene item waits for this event.
	/// </summary>
	public class HintMiniClosedAction : AbstractAction
	{
		public override EActionType Type { get { return EActionType.HintMiniClosed; } }
		public override bool IsInstant { get { return true; } }

		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();
			StartEvents.Add(new HintMiniClosedEvent());
		}
	}
}
