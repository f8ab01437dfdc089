/*
 * A one-shot PlayMaker action that sends TrueEvent if the current game data reports the objective
 * given by Objective in Quest as completed, or FalseEvent if it does not.
 */
using HutongGames.PlayMaker;

namespace Pankapu.Playmaker
{
	public class QuestObjectiveHasBeenCompleted : FsmStateAction
	{
		public QuestData Quest;
		public int Objective;
		public FsmEvent TrueEvent;
		public FsmEvent FalseEvent;

		public override void Reset()
		{
			Quest = null;
			Objective = 0;
		}

		public override void OnEnter()
		{
			Fsm.Event(GameDataManager.Singleton.CurrentData.QuestObjectiveHasBeenCompleted(Quest, Objective) ? TrueEvent : FalseEvent);
			Finish();
		}
	}
}
