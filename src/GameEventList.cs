/*
 * Serializable pairs linking an actor animator to either an animation event name or an animation
 * name.
 */
using System;
using UnityEngine;

namespace Pankapu
{
	#region ActorAnimationEvent

	[Serializable]
	public class ActorAnimationEvent
	{
		public ActorAnimator Animator;
		public string Event;
	}

	#endregion

	#region ActorAnimationInfo

	[Serializable]
	public class ActorAnimationInfo
	{
		public ActorAnimator Animator;
		public string Animation;
	}

	#endregion
}
