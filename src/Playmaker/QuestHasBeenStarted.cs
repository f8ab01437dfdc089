/*
 * A one-shot PlayMaker action that sends TrueEvent if the current game data reports Quest as
 * started, or FalseEvent if it does not.
 */
using HutongGames.PlayMaker;

namespace Pankapu.Playmaker
{
	public class QuestHasBeenStarted : FsmStateAction
	{
		public QuestData Quest;
		public FsmEvent TrueEvent;
		public FsmEvent FalseEvent;
		
		public override void Reset()
		{
			Quest = null;
		}
		
		public override void OnEnter()
		{
			Fsm.Event(GameDataManager.Singleton.CurrentData.QuestHasBeenStarted(Quest) ? TrueEvent : FalseEvent);
			Finish();
		}
	}
}
