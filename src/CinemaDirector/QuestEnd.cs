/*
 * When triggered, starts an action that ends the assigned quest; the cutscene keeps playing.
 */
using UnityEngine;
using Pankapu;

namespace CinemaDirector
{	
	[CutsceneItem("Pankapu", "Quest End", CutsceneItemGenre.GlobalItem)]
	public class QuestEnd : CinemaGlobalEvent
	{
		public QuestData Quest;
		
		public override void Trigger()
		{
			QuestEndAction action = new QuestEndAction(Quest);
			action.Start();
		}
	}
}
