/*
 * Adds a break-and-respawn cycle, run from Run, to a track-following platform. A GroundChange
 * event that lands an element interacting with platforms on this object starts the break timer.
 * When the timer reaches BreakTimer, the platform drops its grounded elements, disables Collider,
 * stops the inherited reset countdown and starts the respawn timer. It then optionally snaps the
 * follower to its start and sets IsActive to the inverse of DeactivateOnBreak. After RespawnTimer
 * elapses, the collider and the IsActive value captured in Awake are restored. Progress and
 * completion events report each phase.
 */
using System;
using UnityEngine;

namespace Pankapu
{
	public class FollowingTrackBreakingPlatform
		: FollowingTrackPlatform
	{
		public delegate void ProgressEventHandler(FollowingTrackBreakingPlatform source, ProgressEventArgs args);

		public class ProgressEventArgs
			: EventArgs
		{
			public ProgressEventArgs(float timer, float duration)
			{
				this.Timer = timer;
				this.Duration = duration;
			}

			public float Timer { get; set; }
			public float Duration { get; set; }

			/// <summary>
			/// Clamped to 1 so overshoot in the last frame reads as complete; for example, Timer
			/// 1.2 over Duration 1 gives 1.
			/// </summary>
			public float Normalized
			{
				get
				{
					return Mathf.Min(1f, this.Timer / this.Duration);
				}
			}
		}

		public event EventHandler RespawnCompleted;
		public event ProgressEventHandler RespawnProgress;
		public event EventHandler BreakStarted;
		public event ProgressEventHandler BreakProgress;
		public event EventHandler BreakCompleted;

		public float BreakTimer = 1f;
		public float RespawnTimer = 5f;
		public bool DeactivateOnBreak;
		public bool RespawnAtStartPosition;

		public Collider2D Collider;

		private bool m_breakTimerEnabled;
		private float m_breakTimerProgress;

		private bool m_respawnTimerEnabled;
		private float m_respawnTimerProgress;

		private bool m_isActiveInitialState;
		private EventArgs m_eventArgs = new EventArgs();
		/// <summary>
		/// One instance is reused for every progress callback, so its Timer and Duration change
		/// between calls.
		/// </summary>
		private ProgressEventArgs m_progressEventArgs = new ProgressEventArgs(0, 0);

		protected override void Awake()
		{
			base.Awake();
			// Captured before any break so that respawn can restore the starting IsActive value.
			m_isActiveInitialState = this.IsActive;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			EventDispatcher
				.Singleton
				.addEventHandler(
					EEventType.GroundChange,
					EventDispatcher.EPriority.Condition,
					this.OnGroundChangeEventHandler
				);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher
				.Singleton
				.removeEventHandler(
					EEventType.GroundChange,
					EventDispatcher.EPriority.Condition,
					this.OnGroundChangeEventHandler
				);
		}

		private void OnGroundChangeEventHandler(PankapuEventArgs args)
		{
			var collisionEvent = args.Event as GroundChangeEvent;
			// A break already in progress is not restarted by further landings.
			if (!m_breakTimerEnabled && collisionEvent.NewGround == this.gameObject && collisionEvent.Target.InteractWithPlatforms)
			{
				m_breakTimerEnabled = true;
				m_breakTimerProgress = 0f;
				if (BreakStarted != null)
				{
					BreakStarted(this, m_eventArgs);
				}
			}
		}

		#region Public member(s)

		public override void Run()
		{
			base.Run();

			if (m_breakTimerEnabled)
			{
				m_breakTimerProgress += Time.deltaTime;

				if (m_breakTimerProgress >= this.BreakTimer)
				{
					// The final BreakProgress is raised with the timer at or past BreakTimer, so
					// Normalized reports 1 before BreakCompleted fires.
					if (BreakProgress != null)
					{
						m_progressEventArgs.Timer = m_breakTimerProgress;
						m_progressEventArgs.Duration = BreakTimer;
						BreakProgress(this, m_progressEventArgs);
					}

					this.ClearGroundedElements();

					this.Collider.enabled = false;
					m_breakTimerEnabled = false;
					// Turning off the inherited reset countdown keeps it from running while the
					// platform is broken.
					m_resetTimerEnabled = false;

					m_respawnTimerEnabled = true;
					m_respawnTimerProgress = 0f;

					if (BreakCompleted != null)
					{
						BreakCompleted(this, m_eventArgs);
					}

					if (RespawnAtStartPosition)
					{
						Follower.SetAtInitialPosition();
					}
					this.IsActive = !DeactivateOnBreak;
				}
				else if (BreakProgress != null)
				{
					m_progressEventArgs.Timer = m_breakTimerProgress ;
					m_progressEventArgs.Duration = BreakTimer;

					BreakProgress(this, m_progressEventArgs);
				}
			}
			else if (m_respawnTimerEnabled)
			{
				
				// Respawn ends on a strict greater-than, so a progress report with Timer equal to
				// RespawnTimer can come before completion.
				m_respawnTimerProgress += Time.deltaTime;
				if (RespawnProgress != null)
				{
					m_progressEventArgs.Timer = m_respawnTimerProgress;
					m_progressEventArgs.Duration = this.RespawnTimer;

					this.RespawnProgress(this, m_progressEventArgs);
				}

				if (m_respawnTimerProgress > this.RespawnTimer)
				{
					this.IsActive = m_isActiveInitialState;
					this.Collider.enabled = true;

					m_respawnTimerEnabled = false;

					if (RespawnCompleted != null)
					{
						RespawnCompleted(this, m_eventArgs);
					}
				}
			}
			
		}

		#endregion
	}
}
