// Stand-in for the PlayMaker plug-in (HutongGames.PlayMaker): a named event that moves an FSM along a transition.
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
	public class FsmEvent
	{
		private static readonly Dictionary<string, FsmEvent> s_events = new Dictionary<string, FsmEvent>();

		public static FsmEvent Finished { get; } = GetFsmEvent("FINISHED");

		public string Name { get; private set; }

		public FsmEvent(string name)
		{
			Name = name;
		}

		/// <summary>Returns the shared event of that name, made on first use.</summary>
		public static FsmEvent GetFsmEvent(string name)
		{
			FsmEvent fsmEvent;
			if (!s_events.TryGetValue(name, out fsmEvent))
			{
				fsmEvent = new FsmEvent(name);
				s_events[name] = fsmEvent;
			}
			return fsmEvent;
		}
	}
}
