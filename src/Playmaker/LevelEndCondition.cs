/*
 * A PlayMaker action that waits for a LevelEnd event while its state is active. It sends TrueEvent
 * only when the level ended as Completed, and finishes on any level end.
 */
using HutongGames.PlayMaker;

namespace Pankapu.Playmaker
{
	public class LevelEndCondition : FsmStateAction
	{
		public FsmEvent TrueEvent;

		/// <summary>
		/// Used both to add and to remove the handler, so it must stay the same while the state is
		/// active.
		/// </summary>
		public EventDispatcher.EPriority Priority = EventDispatcher.EPriority.Indicator;

		public override void OnEnter()
		{
			EventDispatcher.Singleton.addEventHandler(EEventType.LevelEnd, Priority, onLevelEndEventHandler);
		}

		public override void OnExit()
		{
			EventDispatcher.Singleton.removeEventHandler(EEventType.LevelEnd, Priority, onLevelEndEventHandler);
			
			base.OnExit();
		}

		private void onLevelEndEventHandler(PankapuEventArgs args)
		{
			var evnt = (args.Event as LevelEndEvent);
			if (evnt.EndType == ELevelEndType.Completed)
			{
				if (TrueEvent != null)
				{
					Fsm.Event(TrueEvent);
				}
			}
			Finish();
		}
	}
}
