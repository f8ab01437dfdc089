/*
 * A PlayMaker action that listens for SpawnStart while its state is active. When the event's
 * target is in Actors, it sends TrueEvent and finishes.
 */
using System;
using HutongGames.PlayMaker;

namespace Pankapu.Playmaker
{
	public class SpawnStarted : FsmStateAction
	{
		public Actor[] Actors;
		public FsmEvent TrueEvent;
		
		public override void Reset()
		{
			Actors = new Actor[0];
		}
		
		public override void OnEnter()
		{
			EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Condition, OnSpawnStartEventHandler);
		}
		
		public override void OnExit()
		{
			EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Condition, OnSpawnStartEventHandler);
			
			base.OnExit();
		}
		
		private void OnSpawnStartEventHandler(PankapuEventArgs args)
		{
			var evnt = (args.Event as SpawnStartEvent);
			// Events for actors that are not listed are ignored. With the empty array from Reset,
			// the action waits until its state exits.
			if (Array.IndexOf(Actors, evnt.Target) != -1)
			{
				Fsm.Event(TrueEvent);
				Finish();
			}
		}
	}
}
