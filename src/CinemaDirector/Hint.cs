/*
 * Shows a hint during a cutscene and pauses playback until the hint-closed event fires. The hint
 * action is taken from a shared pool and given this event's hint data before it starts.
 */
using UnityEngine;
using Pankapu;

namespace CinemaDirector
{
	[CutsceneItem("Pankapu", "Hint", CutsceneItemGenre.GlobalItem)]
	public class Hint : CinemaGlobalEvent
	{
		public HintData Data;
		
		public override void Trigger()
		{
			EventDispatcher.Singleton.addEventHandler(EEventType.HintClosed, EventDispatcher.EPriority.Condition, OnHitClosedEventHandler);
			
			HintAction hint = ActionPool<HintAction>.GetAction();
			hint.Hint = Data;
			hint.Start();
			
			Cutscene.Pause();
		}
		
		void OnHitClosedEventHandler(PankapuEventArgs args)
		{
			// Removing the handler here means later hint closes do not restart the cutscene.
			EventDispatcher.Singleton.removeEventHandler(EEventType.HintClosed, EventDispatcher.EPriority.Condition, OnHitClosedEventHandler);
			
			this.Cutscene.Play();
		}
	}
}
