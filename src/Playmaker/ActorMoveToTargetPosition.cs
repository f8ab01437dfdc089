/*
 * PlayMaker action that builds a new ActorMoveToTargetPositionAction from its fields. It samples
 * Destination's world position when the action is created and starts from zero elapsed time.
 * Duration is always assigned, so DurationSetted is true.
 */
using UnityEngine;
using Pankapu;
using static Pankapu.Helper.Math;

namespace Pankapu.Playmaker
{
	public class ActorMoveToTargetPosition : AbstractPlaymakerAction
	{
		public MovableActor Actor;
		public Transform Destination;
		public EEasingType Easing;
		public float Duration = 1;

		public override IAbstractAction CreateAction()
		{
			return new ActorMoveToTargetPositionAction()
			{
				Target = Actor,
				Destination = Destination.position,
				TimeEplapsed = 0,
				Duration = Duration,
				Easing = Easing
			};
		}
	}
}
