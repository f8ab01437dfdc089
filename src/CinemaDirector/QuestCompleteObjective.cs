/*
 * Marks one objective of the assigned quest complete when the cutscene reaches this event.
 */
using UnityEngine;
using Pankapu;

namespace CinemaDirector
{	
	[CutsceneItem("Pankapu", "Quest Complete Objective", CutsceneItemGenre.GlobalItem)]
	public class QuestCompleteObjective : CinemaGlobalEvent
	{
		public QuestData Quest;
		/// <summary>
		/// Hidden from the default inspector but, being public, still serialized.
		/// </summary>
		[HideInInspector]
		public int Objective;
		
		public override void Trigger()
		{
			QuestObjectiveCompleteAction action = new QuestObjectiveCompleteAction(Quest, Objective);
			action.Start();
		}
	}
}
