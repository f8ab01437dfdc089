using UnityEngine;
using System;

namespace Pankapu
{
	/// <summary>
	/// Specific platform that can break when a character steps on it.
	/// </summary>
	public class BreakingPlatform : MovingGround
	{
		/// <summary>
		/// Progress event args for ProgressEvent.
		/// </summary>
		public class ProgressEventArgs : EventArgs
		{
			/// <summary>
			/// Gets or sets the timer.
			/// </summary>
			/// <value>The timer.</value>
			public float Timer
			{
				get;
				set;
			}

			/// <summary>
			/// Gets or sets the duration.
			/// </summary>
			/// <value>The duration.</value>
			public float Duration
			{
				get;
				set;
			}

			/// <summary>
			/// Gets the normalized progress.
			/// </summary>
			public float Normalized
			{
				get
				{
					// Normalized is capped at 1. A zero Duration divides by zero before the cap is
					// applied.
					return Mathf.Min(1.0f, Timer / Duration);
				}
			}    

			/// <summary>
			/// Initializes a new instance of the <see cref="Pankapu.BreakingPlatform.ProgressEventArgs"/> class.
			/// </summary>
			/// <param name="timer">Timer.</param>
			/// <param name="duration">Duration.</param>
			public ProgressEventArgs(float timer, float duration)
			{
				Timer = timer;
				Duration = duration;
			}       
		}

		/// <summary>
		/// Progress event handler for ProgressEvent.
		/// </summary>
		public delegate void ProgressEventHandler(BreakingPlatform source, ProgressEventArgs args);

		/// <summary>
		/// Occurs when the platform has respawn.
		/// </summary>
		public event EventHandler RespawnCompleted;

		/// <summary>
		/// Occurs when we can receive respawn progress.
		/// </summary>
		public event ProgressEventHandler RespawnProgress;

		/// <summary>
		/// Occurs when the platform started to break.
		/// </summary>
		public event EventHandler BreakStarted;

		/// <summary>
		/// Occurs when we can receive breaking progress.
		/// </summary>
		public event ProgressEventHandler BreakProgress;

		/// <summary>
		/// Occurs when the platform has break.
		/// </summary>
		public event EventHandler BreakCompleted;

		/// <summary>
		/// The collider.
		/// </summary>
		public Collider2D Collider;

		/// <summary>
		/// The timer before breaking.
		/// </summary>
		public float BreakTimer = 1f;

		/// <summary>
		/// The timer before respawning after breaking.
		/// </summary>
		public float RespawnTimer = 5f;

		/// <summary>
		/// True when the platform is waiting to break.
		/// </summary>
		private bool m_breakTimerEnabled;

		/// <summary>
		/// The current breaking waiting timer progress in seconds.
		/// </summary>
		private float m_breakTimerProgress;

		/// <summary>
		/// True when the platform is waiting to respawn.
		/// </summary>
		private bool m_respawnTimerEnabled;

		/// <summary>
		/// The current respawn waiting timer progress in seconds.
		/// </summary>
		private float m_respawnTimerProgress;

		/// <summary>
		/// The event arguments.
		/// </summary>
		private EventArgs m_eventArgs = new EventArgs();

		/// <summary>
		/// The progress event arguments.
		/// </summary>
		private ProgressEventArgs m_progressEventArgs = new ProgressEventArgs(0, 0);

		/// <summary>
		/// Called when enabled.
		/// </summary>
		protected override void OnEnable()
		{
			// The platform never moves, so it relies on the global ground-change event to detect
			// actors landing on it.
			base.OnEnable();
			// This is interesting to know when the groundElement change, as this object won't move, it won't test its ground change with the current movement.
			EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, OnGroundChangeEventHandler);
		}

		/// <summary>
		/// Called when disabled.
		/// </summary>
		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, OnGroundChangeEventHandler);
		}

		/// <summary>
		/// Run this instance.
		/// </summary>
		public override void Run()
		{
			base.Run();
			if (m_breakTimerEnabled)
			{
				// Wait, then break.
				m_breakTimerProgress += Time.deltaTime;
				if (m_breakTimerProgress >= BreakTimer)
				{
					// On completion the progress is reported as exactly full, so listeners see a
					// final value of 1.
					breakProgress(BreakTimer, BreakTimer);
					ClearGroundedElements();
					Collider.enabled = false;
					m_breakTimerEnabled = false;
					m_respawnTimerEnabled = true;
					m_respawnTimerProgress = 0;
					breakComplete();
				}
				else
				{
					breakProgress(m_breakTimerProgress, BreakTimer);
				}
			}
			else if (m_respawnTimerEnabled)
			{
				// Wait, then respawn.
				m_respawnTimerProgress += Time.deltaTime;
				respawnTimerProgress(m_respawnTimerProgress, RespawnTimer);
				// Respawning uses a strict comparison while breaking uses >=. The progress event
				// can therefore report a Normalized value of 1 for a frame before the respawn
				// happens.
				if (m_respawnTimerProgress > RespawnTimer)
				{
					Collider.enabled = true;
					m_respawnTimerEnabled = false;
					respawn();
				}
			}
		}

		/// <summary>
		/// Raises the ground change event handler event.
		/// </summary>
		/// <param name="args">Arguments.</param>
		private void OnGroundChangeEventHandler(PankapuEventArgs args)
		{
			GroundChangeEvent groundChangeEvent = args.Event as GroundChangeEvent;

			// Only the first landing starts the timer. Landings during the countdown or the
			// respawn phase do not restart it, because the collider is off.
			if (!m_breakTimerEnabled && groundChangeEvent.NewGround == gameObject && groundChangeEvent.Target.InteractWithPlatforms)
			{
				m_breakTimerEnabled = true;
				m_breakTimerProgress = 0;
				breakStart();
			}
		}

		/// <summary>
		/// Called on respawn timer progress.
		/// </summary>
		/// <param name="time">Time.</param>
		/// <param name="duration">Duration.</param>
		protected virtual void respawnTimerProgress(float time, float duration)
		{
			if (RespawnProgress != null)
			{
				m_progressEventArgs.Timer = time;
				m_progressEventArgs.Duration = duration;
				// A single argument object is reused for every notification, so listeners must not
				// keep a reference to it.
				RespawnProgress(this, m_progressEventArgs);
			}
		}

		/// <summary>
		/// Called on respawn.
		/// </summary>
		protected virtual void respawn()
		{            
			if (RespawnCompleted != null)
			{
				RespawnCompleted(this, m_eventArgs);
			}
		}

		/// <summary>
		/// Called on break start.
		/// </summary>
		protected virtual void breakStart()
		{
			if (BreakStarted != null)
			{
				BreakStarted(this, m_eventArgs);
			}
		}

		/// <summary>
		/// Called on break progress.
		/// </summary>
		/// <param name="time">Time.</param>
		/// <param name="duration">Duration.</param>
		protected virtual void breakProgress(float time, float duration)
		{
			if (BreakProgress != null)
			{
				m_progressEventArgs.Timer = time;
				m_progressEventArgs.Duration = duration;
				BreakProgress(this, m_progressEventArgs);
			}
		}

		/// <summary>
		/// Called on break complete.
		/// </summary>
		protected virtual void breakComplete()
		{
			if (BreakCompleted != null)
			{
				BreakCompleted(this, m_eventArgs);
			}
		}
	}
}
