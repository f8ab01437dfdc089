/*
 * Spawns ItopianBall actors while an attack runs: the first after FirstDelay, then one every
 * InvokeInterval with no count limit, until the recovery animation ends the attack.
 */
using System;
using UnityEngine;

namespace Pankapu
{
	public class PatrolChiiWeapon : InvokingActorWeapon
	{
		public float FirstDelay = 1f;

		public float InvokeInterval = 3f;

		private bool m_timerEnabled;
		private float m_timer;
		private float m_timerDuration;

		protected override IActorManager GetActorManager()
		{
			return ActorManager<ItopianBallManager>.Singleton;
		}

		protected override void getSpawnInfo(out Vector3 actorPosition, out bool actorLookingToTheRight, out bool actorInstantSpawn, out string actorSpawnID, out bool actorWarpOnGround)
		{
			actorPosition = Position;
			// Each ball appears instantly at the weapon, facing toward the player's side.
			actorLookingToTheRight = GameManager.Singleton.EnemyTarget.Position.x > Position.x;
			actorInstantSpawn = true;
			actorSpawnID = String.Empty;
			actorWarpOnGround = false;
		}

		protected override void initializeActor(Actor invokedActor, float timeElapsedSinceThrow)
		{
		}

		public override void Run()
		{
			base.Run();

			if (IsAttacking && m_timerEnabled)
			{
				m_timer += Time.deltaTime * Owner.TimeScale;
				if (m_timer > m_timerDuration)
				{
					InvokeActor(0, 0f);
					m_timer = 0f;
					// The defaults spawn just after 1, 4 and 7 seconds and so on, timed with the
					// owner's time scale.
					m_timerDuration = InvokeInterval;
				}
			}
		}

		protected override void onAttackStartConditionImpl()
		{
			base.onAttackStartConditionImpl();

			m_timerEnabled = true;
			m_timer = 0f;
			m_timerDuration = FirstDelay;
		}
	}
}
