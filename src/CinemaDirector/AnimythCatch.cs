/*
 * On trigger, builds a new catch action for the assigned Animyth and starts it, without pausing
 * playback.
 */
using UnityEngine;
using Pankapu;

namespace CinemaDirector
{	
	[CutsceneItem("Pankapu", "Animyth Catch", CutsceneItemGenre.GlobalItem)]
	public class AnimythCatch : CinemaGlobalEvent
	{
		public AnimythData Animyth;

		public override void Trigger()
		{
			AnimythCatchAction catchAction = new AnimythCatchAction(Animyth);
			catchAction.Start();
		}
	}
}
