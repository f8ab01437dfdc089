/*
 * A PlayMaker action that, on entering its state, checks that every listed chapter and level is
 * unlocked in the current game data. It sends FalseEvent at the first locked entry, or TrueEvent
 * when all entries pass.
 */
using HutongGames.PlayMaker;
using System;

namespace Pankapu
{
	public class LevelsUnlockedCondition : FsmStateAction
	{
		[Serializable]
		public class LevelInfo
		{
			public int Chapter = 1;
			public int Level = 1;
		}

		public LevelInfo[] Levels;
		public FsmEvent FalseEvent;
		public FsmEvent TrueEvent;

		public override void OnEnter()
		{
			base.OnEnter();
			for (int i = 0; i < Levels.Length; i++)
			{
				LevelInfo info = Levels[i];
				if (!GameDataManager.Singleton.CurrentData.HasUnlockedLevel(info.Chapter, info.Level))
				{
					if (FalseEvent != null)
					{
						Fsm.Event(FalseEvent);
					}
					Finish();
					return;
				}
			}
			if (TrueEvent != null)
			{
				Fsm.Event(TrueEvent);
				Finish();
				return;
			}
		}
	}
}
