/*
 * PlayMaker state action that pops the animator's idle animation when its state is entered and
 * finishes at once; Animator must be assigned.
 */
using Pankapu;
using HutongGames.PlayMaker;

namespace Pankapu.Playmaker
{
	public class ActorClearIdleAnimation : FsmStateAction
	{
		#region PUBLIC VARS
		public ActorAnimator Animator = null;
		#endregion
		#region INTERFACE
		#region OVERRIDES FSMStateAction
		public override void OnEnter()
		{
			base.OnEnter();
			Animator.PopIdleAnimation();
			Finish();
		}
		#endregion
		#endregion
	}
}
