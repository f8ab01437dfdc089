/*
 * A PlayMaker action that reads a bool game data variable and sends isTrue or isFalse to match. It
 * does this once on entry or, when everyFrame is set, again on every update until the state exits.
 */
using HutongGames.PlayMaker;
using System;

namespace Pankapu.Playmaker
{
	public class GameDataVarBoolTest : FsmStateAction
	{
		public string Variable;
		public FsmEvent isTrue;
		public FsmEvent isFalse;
		public bool everyFrame;

		public override void Reset()
		{
			Variable = String.Empty;
			isTrue = null;
			isFalse = null;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			check();
			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			check();
		}

		private void check()
		{
			bool value = GameDataManager.Singleton.CurrentData.GetBoolVariable(Variable);
			Fsm.Event(value ? isTrue : isFalse);
		}
	}
}
