/*
 * Runs the lifecycle shared by every game action. Start builds the start events and sends each one
 * through the shared event dispatcher. StartImpl runs only if no listener cancelled one of those
 * events. Stop does the same with the stop events, then raises OnStopped and calls StopImpl. While
 * running, actions that are neither instant nor checking sit in ActionManager's list, so its Run
 * loop calls their Run; instant actions stop themselves at the end of Start.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Pankapu
{
	public abstract class AbstractAction : IAbstractAction
	{
		#region PUBLIC VARS
		public abstract EActionType Type { get; }
		public abstract bool IsInstant { get; }
		#endregion
		#region PROTECTED VARS
		/// <summary>
		/// Casting -1 sets every bit. With every bit set, ActionManager.Run skips the action under
		/// any enabled pause type until bits are cleared.
		/// </summary>
		private EPauseType m_affectedByPause = (EPauseType)(-1);
		private EventArgs m_eventArgs = new EventArgs();
		#endregion
		#region PUBLIC METHODS
		public AbstractAction()
		{
			IsRunning = false;
			m_affectedByPause = (EPauseType)(-1);
			StartEvents = new List<AbstractEvent>();
			StopEvents = new List<AbstractEvent>();
		}
		#endregion
		#region INTERFACE METHODS
		public EPauseType AffectedByPause
		{
			get { return m_affectedByPause; }
			set { m_affectedByPause = value; }
		}
		public bool IsChecking { get; set; }
		public bool IsRunning { get; protected set; }
		protected List<AbstractEvent> StartEvents { get; set; }
		protected List<AbstractEvent> StopEvents { get; set; }
		public bool HasBeenCancelled { get; private set; }
		public event EventHandler OnStopped;
		protected void NotifyStoppedEvent()
		{
			if (OnStopped != null)
				OnStopped(this, m_eventArgs);
		}
		public virtual void Run() { }
		protected virtual void CreateStartEvents() { }
		public bool Start()
		{

			if (!IsRunning)
			{
				
					// If a cut-scene pause is already active when the action starts, the CutScene
					// bit is cleared so the action still runs during that cut scene.
					if (InSceneSingleton<GameManager>.Singleton && (InSceneSingleton<GameManager>.Singleton.PauseEnabled & EPauseType.CutScene) != 0)
					{
						m_affectedByPause &= (EPauseType)(~EPauseType.CutScene);
				}
				
				CreateStartEvents();
				IsRunning = true;
				for (int cptEvt = 0; cptEvt < StartEvents.Count; cptEvt++)
				{
					AbstractEvent evt = StartEvents[cptEvt];
					evt.InitializeExecutionVars();

					if (IsChecking)
						evt.IsChecking = true;

					// A cancelled start event stops the loop early, so StartImpl is skipped and
					// Start returns false.
					if (!ThrowEvent(evt))
					{
						IsRunning = false;
						break;
					}
				}

				StartEvents.Clear();

				if (IsRunning)
					StartImpl();

				// The result is captured before an instant action stops itself, so it reports
				// whether the start succeeded rather than the final state.
				bool ret = IsRunning;

				if (IsInstant)
					Stop();

				// A checking start only reports whether the start events would pass, then leaves
				// the action not running so a later real Start is not refused.
				if (IsChecking)
					IsRunning = false;

				return ret;
			}

			return false;
		}

		protected virtual void StartImpl()
		{
			if (!IsInstant && !IsChecking)
				ActionManager.Singleton.AddAction(this);
		}

		protected virtual void CreateStopEvents() { }
		public void Stop()
		{
			if (IsRunning)
			{
				CreateStopEvents();
				IsRunning = false;

				for (int cptEvt = 0; cptEvt < StopEvents.Count; cptEvt++)
				{
					AbstractEvent evt = StopEvents[cptEvt];
					// A cancelled stop event keeps the action running; OnStopped and StopImpl fire
					// only once every stop event has passed.
					if (!ThrowEvent(evt))
					{
						IsRunning = true;
						break;
					}
				}

				StopEvents.Clear();

				if (!IsRunning)
				{
					NotifyStoppedEvent();
					StopImpl();
				}
			}
		}

		protected virtual void StopImpl()
		{
			if (!IsInstant && !IsChecking)
				ActionManager.Singleton.RemoveAction(this);
		}
		#endregion
		#region PROTECTED VIRTUAL METHODS
		protected bool ThrowEvent(AbstractEvent e)
		{
			e.Action = this;
			EventDispatcher.Singleton.Dispatch(e);
			eventThrowed(e);
			// Listeners mark the event cancelled during Dispatch; true means none did.
			return !e.IsCancelled;
		}

		protected virtual void eventThrowed(AbstractEvent e)
		{ }		
		#endregion
	}
}
