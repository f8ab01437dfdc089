/*
 * A PlayMaker action that compares an int game data variable with Value and sends equal, lessThan
 * or greaterThan. It runs once on entry or, when everyFrame is set, on every update.
 */
using HutongGames.PlayMaker;
using System;

namespace Pankapu.Playmaker
{
	public class GameDataVarIntCompare : FsmStateAction
	{
		public string Variable;
		public int Value;
		public FsmEvent equal;
		public FsmEvent lessThan;
		public FsmEvent greaterThan;
		public bool everyFrame;
		
		public override void Reset()
		{
			Variable = String.Empty;
			equal = null;
			lessThan = null;
			greaterThan = null;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			DoIntCompare();
			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoIntCompare();
		}

		/// <summary>
		/// Tests run in the order equal, less, greater and stop at the first event sent. An unset
		/// event skips its test, so with Value 5, a variable of 3 and lessThan unset, nothing is
		/// sent.
		/// </summary>
		private void DoIntCompare()
		{
			int value = GameDataManager.Singleton.CurrentData.GetIntVariable(Variable);

			if (equal != null && value == Value)
			{
				this.Fsm.Event(equal);
				return;
			}
			if (lessThan != null && value < Value)
			{
				this.Fsm.Event(lessThan);
				return;
			}
			if (greaterThan != null && value > Value)
			{
				this.Fsm.Event(greaterThan);
				return;
			}
		}
	}
}
