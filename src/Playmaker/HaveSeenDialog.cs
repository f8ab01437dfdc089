/*
 * A one-shot PlayMaker action that sends TrueEvent if the dialog with DialogID has been seen, or
 * FalseEvent if not, then finishes at once.
 */
using HutongGames.PlayMaker;

namespace Pankapu.Playmaker
{
	public class HaveSeenDialog : FsmStateAction
	{
		public int Chapter = -1;
		public int Level = -1;
		public string DialogID;
		public FsmEvent TrueEvent;
		public FsmEvent FalseEvent;

		public override void OnEnter()
		{
			Fsm.Event(GameDataManager.Singleton.HasSeenDialog(DialogID) ? TrueEvent : FalseEvent);
			Finish();
		}
	}
}
