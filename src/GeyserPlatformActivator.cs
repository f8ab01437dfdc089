/*
 * Links the sequencer to a GeyserPlatform. It copies this item's before-durations to the geyser in
 * Awake, then turns the geyser on or off as the sequence enables or disables this item, passing on
 * the elapsed time.
 */
namespace Pankapu
{
	public class GeyserPlatformActivator
		: SequencerItem
	{
		public GeyserPlatform Target;

		public override bool IsGenerator { get { return false; } }

		protected override void Awake()
		{
			base.Awake();

			EnabledFromSequence += this.onEnabledFromSequence;
			DisabledFromSequence += this.onDisabledFromSequence;
			this.Target.BeforeEnabledDuration = this.BeforeEnabledDuration;
			this.Target.BeforeDisabledDuration = this.BeforeDisabledDuration;
		}

		private void onEnabledFromSequence(SequencerItem source, EnabledEventArgs args)
		{
			this.Target.SetGeyserEnabled(true, args.TimeElapsed);
		}

		private void onDisabledFromSequence(SequencerItem source, DisabledEventArgs args)
		{
			this.Target.SetGeyserEnabled(false, args.TimeElapsed);
		}
	}
}
