/*
 * A PlayMaker action that watches one switch for status changes. It sends EnabledEvent or
 * DisabledEvent to match the new status and finishes after sending.
 */
using HutongGames.PlayMaker;

namespace Pankapu.Playmaker
{
	public class SwitchStatusChangedCondition : FsmStateAction
	{
		public Switch Target;
		public FsmEvent EnabledEvent;
		public FsmEvent DisabledEvent;
		
		public override void OnEnter()
		{
			EventDispatcher.Singleton.addEventHandler(EEventType.SwitchStatusChange, EventDispatcher.EPriority.Condition, onSwitchStatusChangeEventHandler);
		}
		
		public override void OnExit()
		{
			EventDispatcher.Singleton.removeEventHandler(EEventType.SwitchStatusChange, EventDispatcher.EPriority.Condition, onSwitchStatusChangeEventHandler);
		}
		
		private void onSwitchStatusChangeEventHandler(PankapuEventArgs args)
		{
			var evnt = (args.Event as SwitchStatusChangeEvent);
			if (evnt.Target == Target)
			{
				// If the event for the new status is unset, nothing is sent and the action keeps
				// listening for the next change.
				if (evnt.NewStatus)
				{
					if (EnabledEvent != null)
					{
						Fsm.Event(EnabledEvent);
						Finish();
					}
				}
				else
				{
					if (DisabledEvent != null)
					{
						Fsm.Event(DisabledEvent);
						Finish();
					}
				}
			}
		}
	
	}
}
