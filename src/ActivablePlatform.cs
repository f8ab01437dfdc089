using UnityEngine;
using System;

namespace Pankapu
{
	/// <summary>
	/// Specific platform activable by script.
	/// </summary>
	public class ActivablePlatform : MovingGround
	{
		/// <summary>
		/// Enabled event args for EnabledEvent.
		/// </summary>
		public class EnabledEventArgs : EventArgs
		{
			public float TimeElapsed;
			public float Duration;

			/// <summary>
			/// Initializes a new instance of the <see cref="Pankapu.ActivablePlatform.EnabledEventArgs"/> class.
			/// </summary>
			/// <param name="timeEplased">Time eplased.</param> <param name="duration">Total duration of the enabled state.</param>
			public EnabledEventArgs(float timeEplased, float duration)
			{
				TimeElapsed = timeEplased;
				Duration = duration;
			}
		}

		/// <summary>
		/// Disabled event args for DisabledEvent.
		/// </summary>
		public class DisabledEventArgs : EventArgs
		{
			public float TimeElapsed;

			/// <summary>
			/// Initializes a new instance of the <see cref="Pankapu.ActivablePlatform.DisabledEventArgs"/> class.
			/// </summary>
			/// <param name="timeEplased">Time eplased.</param>
			public DisabledEventArgs(float timeEplased)
			{
				TimeElapsed = timeEplased;
			}
		}

		/// <summary>
		/// Disabled event handler for DisabledEvent.
		/// </summary>
		public delegate void DisabledEventHandler(ActivablePlatform sender, DisabledEventArgs args);

		/// <summary>
		/// Occurs when the platform is enabled.
		/// </summary>
		public event EnabledEventHandler Enabled;

		/// <summary>
		/// Enabled event handler for EnabledEvent.
		/// </summary>
		public delegate void EnabledEventHandler(ActivablePlatform sender, EnabledEventArgs args);

		/// <summary>
		/// Occurs when the platform is disabled.
		/// </summary>
		public event DisabledEventHandler Disabled;

		/// <summary>
		/// The collider.
		/// </summary>
		public Collider2D Collider;

		/// <summary>
		/// Called on awake.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			// The platform starts solid-less until a sequencer calls SetEnabled.
			Collider.enabled = false;
		}

		/// <summary>
		/// Enables the platform.
		/// </summary>
		/// <param name="timeElapsed">Time elapsed.</param>
		public void SetEnabled(float timeElapsed, float duration)
		{
			Collider.enabled = true;
			if (Enabled != null)
			{
				Enabled(this, new EnabledEventArgs(timeElapsed, duration));
			}
		}

		/// <summary>
		/// Disables the platform.
		/// </summary>
		/// <param name="timeElapsed">Time elapsed.</param>
		public void SetDisabled(float timeElapsed)
		{
			Collider.enabled = false;
			// Grounded elements are cleared as soon as the collider goes off, so no actor keeps
			// standing on a platform that is no longer solid.
			ClearGroundedElements();
			if (Disabled != null)
			{
				Disabled(this, new DisabledEventArgs(timeElapsed));
			}        
		}
	}
}
