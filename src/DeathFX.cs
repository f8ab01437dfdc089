using System;

namespace Pankapu
{
	/// <summary>
	/// One-shot Spine death effect: its animation's "HideBody" event (or, without one, its end) raises
	/// HideBody, the moment to hide the body it replaces.
	/// </summary>
	public class DeathFX : OneShotSpineFX
	{
		public string HideBodyEventName = "HideBody";

		public event EventHandler HideBody;

		protected override string MarkEventName { get { return HideBodyEventName; } }

		protected override void RaiseMark(EventArgs args)
		{
			if (HideBody != null)
			{
				HideBody(this, args);
			}
		}
	}
}
