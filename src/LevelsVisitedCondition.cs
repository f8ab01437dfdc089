/*
 * A PlayMaker action that, on entering its state, requires every listed chapter, level and part to
 * have been visited in the current game data. The first unvisited entry sends FalseEvent and ends
 * the action. An empty Levels array goes straight to TrueEvent.
 */
using HutongGames.PlayMaker;
using System;

namespace Pankapu
{
	public class LevelsVisitedCondition : FsmStateAction
	{
		[Serializable]
		public class LevelInfo
		{
			public int Chapter = 1;
			public int Level = 1;
			public int Part = 1;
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
				if (!GameDataManager.Singleton.CurrentData.HasVisitedLevel(info.Chapter, info.Level, info.Part))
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
