/*
 * PlayMaker action that pushes an idle animation onto the animator when its state is entered and
 * finishes at once; ActorClearIdleAnimation pops it. Reset gives a fresh AnimationInfo.
 */
using UnityEngine;
using Pankapu;
using HutongGames.PlayMaker;

namespace Pankapu.Playmaker
{
	public class ActorSetIdleAnimation : FsmStateAction
	{
		public ActorAnimationInfo AnimationInfo = null;

		public override void Reset()
		{
			base.Reset();
			AnimationInfo = new ActorAnimationInfo();
		}

		public override void OnEnter()
		{
			base.OnEnter();

			AnimationInfo.Animator.PushIdleAnimation(AnimationInfo.Animation);
			Finish();
		}
	}
}
