/*
 * A one-shot PlayMaker action that sends TrueEvent when Hint's ID is in the current data's seen
 * hints, or FalseEvent if it is not.
 */
using HutongGames.PlayMaker;

namespace Pankapu.Playmaker
{
	public class HaveSeenHint : FsmStateAction
	{
		public HintData Hint;
		public FsmEvent TrueEvent;
		public FsmEvent FalseEvent;
		
		public override void OnEnter()
		{
			Fsm.Event(GameDataManager.Singleton.CurrentData.SeenHints.Contains(Hint.ID) ? TrueEvent : FalseEvent);
			Finish();
		}
	}
}
