/*
 * An instant condition that becomes fulfilled on any Loot event dispatched at Condition priority,
 * no matter what was looted or by whom.
 */
using UnityEngine;

namespace Pankapu
{
	public class LootCondition : SimpleCondition
	{
		public LootCondition()
		{
		}
		
		public override EConditionType Type
		{ 
			get
			{
				return EConditionType.Loot;
			}
		}
		public override bool IsInstant { get { return true; } }
		
		public override void Start ()
		{
			EventDispatcher.Singleton.addEventHandler(EEventType.Loot, EventDispatcher.EPriority.Condition, OnLootEventHandler);
		}
		public override void Stop ()
		{
			EventDispatcher.Singleton.removeEventHandler(EEventType.Loot, EventDispatcher.EPriority.Condition, OnLootEventHandler);
		}
		
		private void OnLootEventHandler(PankapuEventArgs args)
		{
			if (args.Priority != EventDispatcher.EPriority.Condition)
			{
				return;
			}
			
			// Nothing in this class sets it back to false once it is set.
			IsFulfilled = true;
		}
	}
}
