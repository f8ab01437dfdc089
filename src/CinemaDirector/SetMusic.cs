/*
 * Switches music from a cutscene by copying the chosen FMOD event and the fade-out choice into a
 * new music action and starting it.
 */
using UnityEngine;
using Pankapu;

namespace CinemaDirector
{
	[CutsceneItem("Pankapu", "Set Music", CutsceneItemGenre.GlobalItem)]
	public class SetMusic : CinemaGlobalEvent
	{
		[FMODUnity.EventRef]
		public string FmodEvent;
		
		public bool AllowFadeOutOnPreviousMusic = true;
		
		public override void Trigger()
		{
			SetMusicAction action = new SetMusicAction();
			action.FmodEvent = FmodEvent;
			action.AllowFadeOutPreviousMusic = AllowFadeOutOnPreviousMusic;
			action.Start();
		}
	}
}
