/*
 * Each frame, halts the runner while it is dizzy, freezing or playing its run startup by zeroing
 * its speed and ending movement; otherwise it moves it.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace Pankapu
{
	public class BeybladeController : RunnerBasicController<Beyblade>
	{
		public BeybladeAnimator Animator;

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Animator = null;
		}

		protected override void initializeVars()
		{
		}

		protected override void compute(float deltaTime)
		{
			if (Actor.IsDizzy || Actor.IsFreezing || Animator.PlayingRunStartup)
			{
				Behaviour.SpeedFactor = 0;
				Actor.EndMovement();
			}
			else
			{
				Move();
			}
		}
	}
}
