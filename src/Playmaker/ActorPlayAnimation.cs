/*
 * PlayMaker action that builds a new ActorPlayAnimationAction from an animator and animation pair.
 * Reset gives a fresh animation info, no loop, a start offset of 0 and a duration of 1.
 */
using Pankapu;
using HutongGames.PlayMaker;

namespace Pankapu.Playmaker
{
	public class ActorPlayAnimation : AbstractPlaymakerAction
	{
		#region PUBLIC VARS
		public ActorAnimationInfo AnimationInfo = null;
		public bool Loop = false;
		public float StartAt = 0;
		public float Duration;
		#endregion
		#region PUBLIC METHODS
		#endregion		
		#region INTERFACE METHODS
		public override void Reset()
		{
			base.Reset();
			AnimationInfo = new ActorAnimationInfo();
			Loop = false;
			StartAt = 0;
			Duration = 1;
		}

		public override IAbstractAction CreateAction()
		{
			// A looping animation always gets Duration 0, whatever the Duration field holds.
			return new ActorPlayAnimationAction
			{
				Animator = AnimationInfo.Animator,
				Animation = AnimationInfo.Animation,
				Loop = Loop,
				StartAt = StartAt,
				Duration = Loop ? 0 : Duration
			};
		}
		#endregion
		#region PROTECTED VIRTUAL METHODS
		#endregion
		#region PRIVATE METHODS
		#endregion		
	}
}
