/*
 * Moves a ground between a rest position and a raised one, set in Awake as the rest position plus
 * Destination. SetGeyserEnabled starts a move toward the matching end from wherever the platform
 * currently is. PhysicPreRun advances the move each step, with an ease-in-out curve going up and
 * an ease-in curve going down, and rounds positions to pixels. Moves raise progress and completion
 * events, and the mode returns to None at the end.
 */
using System;
using UnityEngine;

namespace Pankapu
{
	public class GeyserPlatform 
		: MovingGround
	{
		public enum EMode
		{
			None,
			GoingUp,
			GoingDown,
		}

		public event EventHandler GeyserEnabledChanged;
		public event EventHandler MovementProgress;
		public event EventHandler MovementCompleted;

		public EMode Mode { get { return m_mode; } }
		public Vector2 Destination = Vector2.up * 5f;

		public float SpeedUp = 5f;
		public float SpeedDown = 5f;
		public Vector2 EnabledPosition { get; private set; }
		public Vector2 DisabledPosition { get; private set; }

		public float BeforeEnabledDuration { get; set; }
		public float BeforeDisabledDuration { get; set; }

		private EMode m_mode;
		private Vector2 m_startPosition;
		private Vector2 m_targetPosition;
		private Vector2 m_modifierPosition;
		private float m_timerProgess;
		private float m_timerDuration;

		private bool m_geyserEnabled;
		private EventArgs m_eventArgs = new EventArgs();



		public bool GeyserEnabled { get { return m_geyserEnabled; } }
		public void SetGeyserEnabled(bool value, float timeElapsed)
		{
			var previous = m_geyserEnabled;
			m_geyserEnabled = value;
			if (previous != m_geyserEnabled)
			{
				if (this.GeyserEnabledChanged != null)
				{
					GeyserEnabledChanged(this, m_eventArgs);
				}

				m_mode = m_geyserEnabled ? EMode.GoingUp : EMode.GoingDown;
				m_startPosition = Position;
				m_targetPosition = m_mode == EMode.GoingUp ? EnabledPosition : DisabledPosition;
				var distance = Vector2.Distance(m_targetPosition, Position);
				m_modifierPosition = m_targetPosition - (Vector2)Position;
				// A negative start delays the move by the before-duration, less any time already
				// elapsed; for example, a delay of 0.5 with 0.2 elapsed starts at -0.3, so motion
				// begins 0.3 seconds later.
				m_timerProgess = timeElapsed - (m_geyserEnabled ? BeforeEnabledDuration : BeforeDisabledDuration);
				// The duration comes from the remaining distance, so a move reversed midway takes
				// proportionally less time; for example, 3 units at speed 5 take 0.6 seconds.
				m_timerDuration = distance / (m_mode == EMode.GoingUp ? SpeedUp : SpeedDown);
			}
		}

		protected override void Awake()
		{
			base.Awake();

			DisabledPosition = Position;
			EnabledPosition = DisabledPosition + this.Destination;
		}

		#region Inherited member(s)

		public override bool HasPhysicPreRun
		{
			get{ return true; }
		}

		public override void PhysicPreRun()
		{
			base.PhysicPreRun();

			switch (m_mode)
			{
				case EMode.GoingUp:
				case EMode.GoingDown:
					m_timerProgess += Time.deltaTime;
					// Nothing moves while the timer is still in its negative delay.
					if (m_timerProgess > 0)
					{
						var percent = m_mode == EMode.GoingUp 
							? Pankapu.Helper.Math.EaseInOutCubic(
							m_timerProgess,
							0f,
							1f,
							m_timerDuration,
							true
							) 
							: Pankapu.Helper.Math.EaseInCubic(
							m_timerProgess,
							0f,
							1f,
							m_timerDuration,
							true
							);

						this.Position = 
							DisplayHelper.PixelPerfectRound(
								this.m_startPosition + this.m_modifierPosition * percent
							);

						if (this.MovementProgress != null)
						{
							MovementProgress(this, m_eventArgs);
						}

						// The move ends, and the mode resets, only when the eased value is exactly
						// 1.
						if (percent == 1f)
						{
							if (this.MovementCompleted != null)
							{
								MovementCompleted(this, m_eventArgs);
							}

							m_mode = EMode.None;
						}
					}
					break;
			}
		}

		#endregion
	}
}
