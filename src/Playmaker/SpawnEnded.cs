/*
 * A PlayMaker action that listens for SpawnEnd while its state is active. When the spawned target
 * is one of Actors, it sends TrueEvent and finishes.
 */
using System;
using HutongGames.PlayMaker;

namespace Pankapu.Playmaker
{
	public class SpawnEnded : FsmStateAction
	{
		public Actor[] Actors;
		public FsmEvent TrueEvent;
		
		public override void Reset()
		{
			Actors = new Actor[0];
		}
		
		public override void OnEnter()
		{
			EventDispatcher.Singleton.addEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Condition, OnSpawnEndEventHandler);
		}
		
		public override void OnExit()
		{
			EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Condition, OnSpawnEndEventHandler);
			
			base.OnExit();
		}
		
		private void OnSpawnEndEventHandler(PankapuEventArgs args)
		{
			var evnt = (args.Event as SpawnEndEvent);
			// Array.IndexOf matches by equality, and with the empty array that Reset leaves, no
			// spawn ever matches.
			if (Array.IndexOf(Actors, evnt.Target) != -1)
			{
				Fsm.Event(TrueEvent);
				Finish();
			}
		}
	}
}
