/*
 * A PlayMaker action that watches a group of switches and recounts all of them whenever one
 * changes. It sends EnabledEvent and finishes once every switch is enabled, or sends DisabledEvent
 * and finishes once every switch is disabled.
 */
using HutongGames.PlayMaker;
using System;

namespace Pankapu.Playmaker
{
	public class SwitchesStatusChangedCondition : FsmStateAction
	{
		public Switch[] Targets;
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
			if (Array.IndexOf(Targets, evnt.Target) != -1)
			{
				checkStatus();
			}
		}

		/// <summary>
		/// Mixed states send nothing. With three switches, two enabled and one disabled,
		/// enabledCount is 2 and disabledCount is 1, so neither equals 3 and the action keeps
		/// waiting.
		/// </summary>
		private void checkStatus()
		{
			int enabledCount = 0;
			int disabledCount = 0;
			for (int i = 0; i < Targets.Length; ++i)
			{
				if (Targets[i].IsEnabled)
				{
					enabledCount++;
				}
				else
				{
					disabledCount++;
				}
			}
			if (EnabledEvent != null && enabledCount == Targets.Length)
			{
				Fsm.Event(EnabledEvent);
				Finish();
			}
			else if (DisabledEvent != null && disabledCount == Targets.Length)
			{
				Fsm.Event(DisabledEvent);
				Finish();
			}
		}
	}
}
