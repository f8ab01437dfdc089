/*
 * PlayMaker action that lowers the animator's BlockingAnimationCount by one when its state is
 * entered, then finishes at once.
 */
using UnityEngine;
using Pankapu;
using HutongGames.PlayMaker;

namespace Pankapu.Playmaker
{
	public class ActorStopLoopingAnimation : FsmStateAction
	{
		public ActorAnimator ActorAnimator;

		public override void OnEnter()
		{
			base.OnEnter();

			ActorAnimator.BlockingAnimationCount--;
			Finish();
		}
	}
}
