/*
 * A PlayMaker action that waits for a Loot event in which both the loot and the looter match its
 * fields, then sends LootEvent and finishes. Other loot events are ignored.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Pankapu.Playmaker
{
	public class LootCondition : FsmStateAction
	{
		public Actor Looter;
		public Loot Loot;
		public FsmEvent LootEvent;

		public override void Reset()
		{
			Loot = null;
		}

		public override void Awake()
		{
			base.Awake();

			// With no looter assigned, the first Player found in the scene is used, so matching
			// loot picked up by any other actor never fires.
			if (Looter == null)
			{
				Looter = Object.FindObjectOfType<Player>();
			}
		}

		public override void OnEnter()
		{
			EventDispatcher.Singleton.addEventHandler(EEventType.Loot, EventDispatcher.EPriority.Condition, OnLootEventHandler);
		}

		public override void OnExit()
		{
			EventDispatcher.Singleton.removeEventHandler(EEventType.Loot, EventDispatcher.EPriority.Condition, OnLootEventHandler);

			base.OnExit();
		}

		private void OnLootEventHandler(PankapuEventArgs args)
		{
			var evnt = (args.Event as LootEvent);
			if (evnt.Loot == Loot && evnt.Looter == Looter)
			{
				Fsm.Event(LootEvent);
				Finish();
			}
		}
	}
}
