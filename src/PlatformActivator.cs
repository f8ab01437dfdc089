using UnityEngine;
using Pankapu.Helper;

namespace Pankapu
{
	/// <summary>
	/// Specific script able of enabling an ActivablePlatform element at a specific time.
	/// </summary>
	public class PlatformActivator : SequencerItem 
	{
		/// <summary>
		/// Gets a value indicating whether this <see cref="Pankapu.PlatformActivator"/> is a generator.
		/// </summary>
		/// <value><c>true</c> if is generator; otherwise, <c>false</c>.</value>
		public override bool IsGenerator
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// The platform to activate.
		/// </summary>
		public ActivablePlatform Platform;

		/// <summary>
		/// Called on awake.
		/// </summary>
		protected override void Awake () 
		{
			// Must call base.
			base.Awake();
			EnabledFromSequence += onEnabledFromSequenceEventHandler;
			DisabledFromSequence += onDisabledFromSequenceEventHandler;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Platform = null;
		}

		/// <summary>
		/// Called when element is enabled from the sequence.
		/// </summary>
		/// <param name="source">Source of the event.</param>
		/// <param name="args">Arguments of the event.</param>
		private void onEnabledFromSequenceEventHandler(SequencerItem source, SequencerItem.EnabledEventArgs args)
		{
			// This forwards the whole sequence duration so listeners can schedule the platform's
			// disappearance.
			Platform.SetEnabled(args.TimeElapsed, args.SequenceDuration);
		}

		/// <summary>
		/// Called when element is disabled from the sequence.
		/// </summary>
		/// <param name="source">Source of the event.</param>
		/// <param name="args">Arguments of the event.</param>
		private void onDisabledFromSequenceEventHandler(SequencerItem source, SequencerItem.DisabledEventArgs args)
		{
			Platform.SetDisabled(args.TimeElapsed);
		}
	}
}
