/*
 * Keeps the crystal enemy crawling. Movement restarts whenever the actor is neither moving nor
 * dizzy, the facing flips on each collision the behaviour reports, and the speed factor becomes +1
 * or -1 from the facing, or 0 when the actor is not moving.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace Pankapu
{
	using MathHelp = Pankapu.Helper.Math;

	public class CrystalGelathController : ActorController
	{
        public CrystalGelath Actor;
		public StuckOnWallActorMovementBehaviour Behaviour;

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Actor = null;
			Behaviour = null;
		}

		protected override void initializeVars()
		{
		}

		protected override void compute(float deltaTime)
		{
			if (!Actor.IsMoving && !Actor.IsDizzy)
			{
				Actor.StartMovement();
			}
			if (Actor.IsMoving)
			{
				if (Behaviour.Collision)
				{
					LookingToTheRight = !LookingToTheRight;
				}
				Behaviour.SpeedFactor = LookingToTheRight ? 1f : -1f;
			}
			else
			{
				Behaviour.SpeedFactor = 0;
			}
		}
	}
}
