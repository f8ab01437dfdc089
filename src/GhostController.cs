/*
 * Steers the ghost toward the centre of the enemy target's collider while the ghost is tangible,
 * and halts it while it is intangible. The heading is smoothed by lerping. The chase stops when
 * both the ghost and the target are farther than MaxDistanceFromOrigin from the ghost's
 * SpawnPosition.
 */
using UnityEngine;

namespace Pankapu
{
	public class GhostController : ActorController
	{
		public FlyingActorBehaviour Behaviour;
		public float DirectionLerpFactor = 5;
		public float MaxDistanceFromOrigin = 20;
		public Vector2 Direction { get; private set; }

		private Ghost m_ghost;


		
		protected override void Awake()
		{
			base.Awake();
			
			m_ghost = Target as Ghost;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			Behaviour = null;
			m_ghost = null;
		}

		
		
		protected override void initializeVars()
		{

		}

		protected override void compute(float deltaTime)
		{
			if (m_ghost.IsTangible)
			{
				if (!m_ghost.IsMoving)
					m_ghost.StartMovement();

				Vector3 destination = InSceneSingleton<GameManager>.Singleton.EnemyTarget.PositionCollider.Bounds.center;

				Vector3 distanceFromOrigin = Position - m_ghost.SpawnPosition;
				bool actorIsFarFromOrigin = distanceFromOrigin.magnitude > MaxDistanceFromOrigin;

				Vector3 destinationDistanceFromOrigin = destination - m_ghost.SpawnPosition;
				bool destinationIsFarFromOrigin = destinationDistanceFromOrigin.magnitude > MaxDistanceFromOrigin;

				// The ghost stops only when both are far away, so a far ghost still chases a
				// target that is back near the origin.
				if (actorIsFarFromOrigin && destinationIsFarFromOrigin)
				{
                    Direction = Vector2.zero;
					Behaviour.SpeedFactor = Vector2.zero;
				}
				else
				{
					Vector2 direction = (destination - Position).normalized;
					
					// Smoothing example: with DirectionLerpFactor 5 and a 0.02 s frame, t = 0.1,
					// so Direction moves 10% toward the new heading each frame. While turning, its
					// length can drop below 1, which also lowers speed.
					Direction = Vector2.Lerp(Direction, direction, Time.deltaTime * DirectionLerpFactor);
					Behaviour.SpeedFactor = new Vector2(Direction.x ,Direction.y);

					// Facing follows the smoothed heading, not the raw one.
					Target.LookingToTheRight = Direction.x > 0.0f;
				}
			}
			else
			{
				Behaviour.SpeedFactor = Vector2.zero;
				m_ghost.EndMovement();
			}
		}
	}
}
