/*
 * A PlayMaker action that listens for LevelStart at Condition priority while its state is active
 * and finishes on the first one it receives.
 */
using HutongGames.PlayMaker;

namespace Pankapu.Playmaker
{
	public class LevelStart : FsmStateAction
	{
		public FsmEvent FirstTimeEvent;
		public FsmEvent TrueEvent;

		public override void OnEnter()
		{
			EventDispatcher.Singleton.addEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Condition, onLevelStartEventHandler);
		}

		public override void OnExit()
		{
			EventDispatcher.Singleton.removeEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Condition, onLevelStartEventHandler);

			base.OnExit();
		}

		private void onLevelStartEventHandler(PankapuEventArgs args)
		{
			var evnt = (args.Event as LevelStartEvent);
			// On a first-time start, FirstTimeEvent is sent before TrueEvent, and both are sent in
			// the same call when they are set.
			if (evnt.FirstTime)
			{
				if (FirstTimeEvent != null)
				{
					Fsm.Event(FirstTimeEvent);
				}
			}
			if (TrueEvent != null)
			{
				Fsm.Event(TrueEvent);
			}
			Finish();
		}
	}
}
