// Stand-in for the PlayMaker plug-in (HutongGames.PlayMaker): a state (its actions and outgoing transitions) and a transition.
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
	public class FsmState
	{
		private readonly List<FsmTransition> m_transitions = new List<FsmTransition>();

		public string Name { get; private set; }
		public FsmStateAction[] Actions { get; private set; }
		public FsmTransition[] Transitions { get { return m_transitions.ToArray(); } }

		internal FsmState(string name, FsmStateAction[] actions)
		{
			Name = name;
			Actions = actions ?? new FsmStateAction[0];
		}

		/// <summary>Leaves this state for toState when eventName is sent while it is active.</summary>
		public FsmState AddTransition(string eventName, string toState)
		{
			m_transitions.Add(new FsmTransition(FsmEvent.GetFsmEvent(eventName), toState));
			return this;
		}

		internal FsmTransition GetTransition(string eventName)
		{
			for (int i = 0; i < m_transitions.Count; i++)
			{
				if (m_transitions[i].EventName == eventName)
				{
					return m_transitions[i];
				}
			}
			return null;
		}
	}

	public class FsmTransition
	{
		public FsmEvent FsmEvent { get; private set; }
		public string EventName { get { return FsmEvent.Name; } }
		public string ToState { get; private set; }

		public FsmTransition(FsmEvent fsmEvent, string toState)
		{
			FsmEvent = fsmEvent;
			ToState = toState;
		}
	}
}
