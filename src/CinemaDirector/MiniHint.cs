/*
 * Shows a mini hint with the assigned data through a pooled action and pauses the cutscene. The
 * mini-hint-closed handler unsubscribes itself and resumes playback.
 */
using UnityEngine;
using Pankapu;

namespace CinemaDirector
{
	[CutsceneItem("Pankapu", "MiniHint", CutsceneItemGenre.GlobalItem)]
	public class MiniHint : CinemaGlobalEvent
	{
		public HintMiniData Data;
		
		public override void Trigger()
		{
			EventDispatcher.Singleton.addEventHandler(EEventType.HintMiniClosed, EventDispatcher.EPriority.Condition, onHintMiniClosedEventHandler);
		
			HintMiniAction hintMini = ActionPool<HintMiniAction>.GetAction();
			hintMini.Hint = Data;
			hintMini.Start();
			
			Cutscene.Pause();
		}
		
		void onHintMiniClosedEventHandler(PankapuEventArgs args)
		{
			// Detaching here ties each trigger to a single resume.
			EventDispatcher.Singleton.removeEventHandler(EEventType.HintMiniClosed, EventDispatcher.EPriority.Condition, onHintMiniClosedEventHandler);
			
			this.Cutscene.Play();
		}
	}
}
