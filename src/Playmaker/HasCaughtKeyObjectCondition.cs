/*
 * A PlayMaker action that, on entering its state, checks whether every listed key object has been
 * caught and stops at the first one that has not. It then sends TrueEvent or FalseEvent if that
 * event is set, and finishes. An empty array counts as all caught.
 */
using HutongGames.PlayMaker;

namespace Pankapu.Playmaker
{
	public class HasCaughtKeyObjectCondition : FsmStateAction
	{
		public KeyObjectData[] KeyObjects;
		public FsmEvent TrueEvent;
		public FsmEvent FalseEvent;

		public override void Reset()
		{
			KeyObjects = new KeyObjectData[1];
		}

		public override void OnEnter()
		{
			base.OnEnter();

			bool result = true;
			for (int i = 0; i < KeyObjects.Length; ++i)
			{
				if (!GameDataManager.Singleton.HasCaughtKeyObject(KeyObjects[i]))
				{
					result = false;
					break;
				}
			}

			if (result)
			{
				if (TrueEvent != null) { Fsm.Event(TrueEvent); }
			}
			else if (!result)
			{
				if (FalseEvent != null) { Fsm.Event(FalseEvent); }
			}

			Finish();
		}
	}
}
