using System;

namespace Pankapu
{
	/// <summary>
	/// One-shot Spine spawn effect: its animation's "DisplayPankapu" event (or, without one, its end)
	/// raises DisplayPankapu, the moment to show the character it brings in.
	/// </summary>
	public class SpawnFX : OneShotSpineFX
	{
		public string DisplayPankapuEventName = "DisplayPankapu";

		public event EventHandler DisplayPankapu;

		protected override string MarkEventName { get { return DisplayPankapuEventName; } }

		protected override void RaiseMark(EventArgs args)
		{
			if (DisplayPankapu != null)
			{
				DisplayPankapu(this, args);
			}
		}
	}
}
