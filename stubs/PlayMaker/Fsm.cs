// Stand-in for the PlayMaker plug-in (HutongGames.PlayMaker): a state machine that runs its active state's actions and follows transitions on events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public class Fsm
	{
		// Transitions taken in one go beyond this are a loop of states that finish at once.
		private const int MaxLoopCount = 1000;

		private readonly List<FsmState> m_states = new List<FsmState>();
		private FsmState m_pendingState;
		private int m_depth;
		private bool m_exiting;
		private bool m_finishedSent;

		public string Name { get; set; }
		public MonoBehaviour Owner { get; private set; }
		public GameObject GameObject { get { return Owner != null ? Owner.gameObject : null; } }
		public string StartState { get; set; }
		public FsmState ActiveState { get; private set; }
		public string ActiveStateName { get { return ActiveState != null ? ActiveState.Name : string.Empty; } }
		public bool Started { get; private set; }

		public Fsm(MonoBehaviour owner, string name = "FSM")
		{
			Owner = owner;
			Name = name;
		}

		/// <summary>Adds a state running the given actions; the first state added is the start state unless StartState is set.</summary>
		public FsmState AddState(string name, params FsmStateAction[] actions)
		{
			FsmState state = new FsmState(name, actions);
			m_states.Add(state);
			if (StartState == null)
			{
				StartState = name;
			}
			foreach (FsmStateAction action in state.Actions)
			{
				action.Init(this, state);
				if (Started)
				{
					action.Awake();
				}
			}
			return state;
		}

		public FsmState GetState(string name)
		{
			return m_states.Find(s => s.Name == name);
		}

		/// <summary>Awakes every action once, then enters the start state.</summary>
		public void Start()
		{
			if (!Started)
			{
				Started = true;
				foreach (FsmState state in m_states)
				{
					foreach (FsmStateAction action in state.Actions)
					{
						action.Awake();
					}
				}
			}
			Stop();
			FsmState start = StartState != null ? GetState(StartState) : null;
			if (start != null)
			{
				m_pendingState = start;
				ProcessPending();
			}
		}

		/// <summary>Exits the active state; the machine then does nothing until started again.</summary>
		public void Stop()
		{
			m_pendingState = null;
			ExitActiveState();
		}

		/// <summary>Updates the active state's unfinished actions, then sends FINISHED once all are finished.</summary>
		public void Update()
		{
			FsmState state = ActiveState;
			if (state == null)
			{
				return;
			}
			m_depth++;
			try
			{
				foreach (FsmStateAction action in state.Actions)
				{
					if (!action.Finished)
					{
						action.OnUpdate();
						if (m_pendingState != null || ActiveState != state)
						{
							break;
						}
					}
				}
				if (m_pendingState == null && ActiveState == state)
				{
					CheckFinished();
				}
			}
			finally
			{
				m_depth--;
			}
			ProcessPending();
		}

		public void Event(string eventName)
		{
			Event(FsmEvent.GetFsmEvent(eventName));
		}

		/// <summary>
		/// Takes the active state's transition for the event, if any. Sent from an action, the switch happens once that
		/// action returns and the state's later actions are skipped; the first event sent wins. Events sent while a
		/// state is exiting are ignored.
		/// </summary>
		public void Event(FsmEvent fsmEvent)
		{
			if (fsmEvent == null || ActiveState == null || m_exiting)
			{
				return;
			}
			FsmTransition transition = ActiveState.GetTransition(fsmEvent.Name);
			FsmState target = transition != null ? GetState(transition.ToState) : null;
			if (target == null)
			{
				return;
			}
			if (m_pendingState == null)
			{
				m_pendingState = target;
			}
			ProcessPending();
		}

		private void ProcessPending()
		{
			if (m_depth > 0)
			{
				return;
			}
			m_depth++;
			try
			{
				int loops = 0;
				while (m_pendingState != null)
				{
					if (++loops > MaxLoopCount)
					{
						m_pendingState = null;
						throw new InvalidOperationException("FSM " + Name + ": loop of more than " + MaxLoopCount + " transitions in " + ActiveStateName);
					}
					FsmState next = m_pendingState;
					m_pendingState = null;
					ExitActiveState();
					EnterState(next);
				}
			}
			finally
			{
				m_depth--;
			}
		}

		private void EnterState(FsmState state)
		{
			ActiveState = state;
			m_finishedSent = false;
			foreach (FsmStateAction action in state.Actions)
			{
				action.Finished = false;
			}
			foreach (FsmStateAction action in state.Actions)
			{
				action.OnEnter();
				if (m_pendingState != null || ActiveState != state)
				{
					return;
				}
			}
			CheckFinished();
		}

		private void ExitActiveState()
		{
			FsmState state = ActiveState;
			if (state == null || m_exiting)
			{
				return;
			}
			m_exiting = true;
			try
			{
				foreach (FsmStateAction action in state.Actions)
				{
					action.OnExit();
				}
			}
			finally
			{
				m_exiting = false;
				ActiveState = null;
			}
		}

		private void CheckFinished()
		{
			if (m_finishedSent)
			{
				return;
			}
			foreach (FsmStateAction action in ActiveState.Actions)
			{
				if (!action.Finished)
				{
					return;
				}
			}
			m_finishedSent = true;
			Event(FsmEvent.Finished);
		}
	}
}
