/*
 * Plays a Memolith catch from a cutscene. Trigger listens for the Memolith flash closing, starts a
 * pooled catch action for the assigned Memolith and pauses playback, and the handler then resumes
 * it.
 */
using UnityEngine;
using Pankapu;

namespace CinemaDirector
{	
	[CutsceneItem("Pankapu", "Memolith Catch", CutsceneItemGenre.GlobalItem)]
	public class MemolithCatch : CinemaGlobalEvent
	{
		public MemolithData Memolith;
			
		public override void Trigger()
		{
			EventDispatcher.Singleton.addEventHandler(EEventType.MemolithFlashClosed, EventDispatcher.EPriority.Condition, OnMemolithFlashClosedEventHandler);
			
			MemolithCatchAction mCatch = ActionPool<MemolithCatchAction>.GetAction();
			mCatch.Memolith = Memolith;
			mCatch.Start();
			
			Cutscene.Pause();
		}
		
		void OnMemolithFlashClosedEventHandler(PankapuEventArgs args)
		{
			// Unsubscribes before resuming, so only this trigger's flash closing restarts
			// playback.
			EventDispatcher.Singleton.removeEventHandler(EEventType.MemolithFlashClosed, EventDispatcher.EPriority.Condition, OnMemolithFlashClosedEventHandler);
			
			this.Cutscene.Play();
		}
	}
}
