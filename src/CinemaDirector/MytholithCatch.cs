/*
 * Starts a pooled catch action for the assigned Mytholith when triggered; unlike the Memolith
 * event, the cutscene keeps playing.
 */
using UnityEngine;
using Pankapu;

namespace CinemaDirector
{	
	[CutsceneItem("Pankapu", "Mytholith Catch", CutsceneItemGenre.GlobalItem)]
	public class MytholithCatch : CinemaGlobalEvent
	{
		public MytholithData Mytholith;
			
		public override void Trigger()
		{
			MytholithCatchAction mCatch = ActionPool<MytholithCatchAction>.GetAction();
			mCatch.Mytholith = Mytholith;
			mCatch.Start();
		}
	}
}
