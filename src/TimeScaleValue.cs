/*
 * Tracks one owner's time scale as the minimum of all active modifiers, with 1 when none are
 * active. A TimeScaleStart event for the owner records its action's modifier and lowers Value when
 * the modifier is smaller; a TimeScaleEnd event removes that action and recomputes the minimum of
 * the rest. ValueChanged fires only when Value actually changes. Initialize resets the state and
 * subscribes, and Uninitialize unsubscribes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
	public class TimeScaleValue
	{
		private ITimeScaledGameElement m_owner;

		public TimeScaleValue(ITimeScaledGameElement owner)
		{
			this.m_owner = owner;
			this.m_modifiers = new Dictionary<AbstractAction, float>();

			// m_value starts at 0, so this assignment changes it, but no listener can be attached
			// yet.
			this.Value = 1f;
		}

		private Dictionary<AbstractAction, float> m_modifiers;

		private float m_value;
		public float Value
		{
			get
			{
				return this.m_value;
			}
			private set
			{
				// Exact float comparison: only a real change raises ValueChanged.
				if (this.m_value == value)
				{
					return;
				}

				this.m_value = value;
				if (ValueChanged != null)
				{
					this.ValueChanged(this, this.m_eventArgs);
				}
			}
		}

		public event EventHandler ValueChanged;
		/// <summary>
		/// One EventArgs instance is reused for every notification.
		/// </summary>
		private EventArgs m_eventArgs = new EventArgs();

		public void Initialize()
		{
			this.Value = 1f;
			this.m_modifiers.Clear();

			EventDispatcher.Singleton.addEventHandler(EEventType.TimeScaleStart, EventDispatcher.EPriority.Indicator, this.onTimeScaleStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.TimeScaleEnd, EventDispatcher.EPriority.Indicator, this.onTimeScaleEndEventHandler);
		}

		public void Uninitialize()
		{
			EventDispatcher.Singleton.removeEventHandler(EEventType.TimeScaleStart, EventDispatcher.EPriority.Indicator, this.onTimeScaleStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.TimeScaleEnd, EventDispatcher.EPriority.Indicator, this.onTimeScaleEndEventHandler);
		}

		private void onTimeScaleStartEventHandler(PankapuEventArgs args)
		{
			TimeScaleStartEvent timeScaleStartEvent = args.Event as TimeScaleStartEvent;
			if (timeScaleStartEvent.Target.Equals(m_owner))
			{
				// The smallest modifier wins. Value starts at 1, so a modifier of 2 leaves Value
				// at 1 and one of 0.5 lowers it to 0.5. Value is lowered before the Add, which
				// throws if the action is already recorded.
				this.Value = Mathf.Min(this.Value, timeScaleStartEvent.Modifier);
				this.m_modifiers.Add(timeScaleStartEvent.Action, timeScaleStartEvent.Modifier);
			}
		}

		private void onTimeScaleEndEventHandler(PankapuEventArgs args)
		{
			TimeScaleEndEvent timeScaleEndEvent = args.Event as TimeScaleEndEvent;
			if (timeScaleEndEvent.Target.Equals(m_owner))
			{
				// The recompute happens only when the action was recorded. With 0.5 and 0.25
				// active, ending the 0.25 action gives 0.5, and ending the last one returns to 1.
				if (this.m_modifiers.Remove(timeScaleEndEvent.Action))
				{
					float newValue = 1f;
					foreach (float value in this.m_modifiers.Values)
					{
						newValue = Mathf.Min(value, newValue);
					}
					this.Value = newValue;
				}
			}
		}
	}
}
