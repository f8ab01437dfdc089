/*
 * When triggered, starts an action that begins the assigned quest, without pausing the cutscene.
 */
using UnityEngine;
using Pankapu;

namespace CinemaDirector
{	
	[CutsceneItem("Pankapu", "Quest Start", CutsceneItemGenre.GlobalItem)]
	public class QuestStart : CinemaGlobalEvent
	{
		public QuestData Quest;
		
		public override void Trigger()
		{
			QuestStartAction action = new QuestStartAction(Quest);
			action.Start();
		}
	}
}
