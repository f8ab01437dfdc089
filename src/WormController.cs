/*
 * Controls a worm that waits hidden in the ground and moves while hidden. It surfaces when the
 * enemy target comes within SpawnAtDistance, and attacks on a timer while the target stays within
 * AttackBelowDistance. Once surfaced and not attacking, it hides again when the target goes beyond
 * DespawnAtDistance. compute does nothing while the spawn animation plays, and nothing during the
 * despawn animation until its sand event lets the worm move. Patrol limits are detached and put in
 * order on each spawn start.
 */
using UnityEngine;
using Spine;

namespace Pankapu
{
	public class WormController : RunnerBasicController<Worm> 
	{
		public WormAnimator WormAnimator;
		public float SpawnAtDistance = 4f;
		public float DespawnAtDistance = 6f;
		public float AttackBelowDistance = 4f;
		public float AttackFirstDelay = 4f;
		public float AttackDelay = 4f;

		private float m_attackTimer;
		private float m_attackTimerDuration;
		/// <summary>
		/// Set by the sand animation event during despawn, and cleared when the worm hides again.
		/// </summary>
		private bool m_despawnCanMove;



		protected override void Awake()
		{
			base.Awake();

			Behaviour.GravityBehaviour.StopOnFall = true;
			// Hooks the animator's animation events so the sand event can be caught.
			WormAnimator.AnimationEvent += onAnimationEvent;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			WormAnimator = null;
		}



		protected override void initializeVars()
		{
			m_attackTimer = 0;
			// The first attack after surfacing waits AttackFirstDelay, and later attacks wait
			// AttackDelay.
			m_attackTimerDuration = AttackFirstDelay;
			m_despawnCanMove = false;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			
			EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Display, onSpawnStartEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			
			EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Display, onSpawnStartEventHandler);
		}



		protected override void compute(float deltaTime)
		{
			if (!WormAnimator.IsPlayingDespawn || m_despawnCanMove)
			{
				if (!WormAnimator.IsPlayingSpawn)
				{
					if (Actor.HidedInGround)
					{
						if (Vector2.Distance(InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position, Position) < SpawnAtDistance)
						{
							// The worm does not surface while the despawn animation is still
							// playing.
							if (!WormAnimator.IsPlayingDespawn)
							{
								LookingToTheRight = InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x > Position.x;
								
								Actor.HidedInGround = false;
								Actor.EndMovement();
							}
						}
						else
						{
							if (!Actor.IsMoving)
								Actor.StartMovement();
							
							if (Actor.IsMoving)
								Move();
						}
					}
					else if (!Actor.Weapon.IsAttacking)
					{
						// The worm hides only when it is not attacking and the target is beyond
						// DespawnAtDistance. The timer is reset so the next surfacing waits
						// AttackFirstDelay again.
						if (Vector2.Distance(InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position, Position) > DespawnAtDistance)
						{
							m_despawnCanMove = false;
							
							Actor.HidedInGround = true;
							
							m_attackTimer = 0.0f;
							m_attackTimerDuration = AttackFirstDelay;
						}
						else
						{
							LookingToTheRight = InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x > Position.x;

							if (Vector2.Distance(InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position, Position) < AttackBelowDistance)
							{
								m_attackTimer += deltaTime;

								if (m_attackTimer > m_attackTimerDuration)
								{
									Actor.Weapon.Use();
									
									m_attackTimer = 0;
									m_attackTimerDuration = AttackDelay;
								}
							}
							else
							{
								// Infinity makes the next check fire at once when the target comes
								// back into range. Example: a target at 5 (between 4 and 6) sets
								// the timer to infinity. When the target moves to 3, timer + dt
								// stays infinite and exceeds the duration, so Weapon.Use runs in
								// that frame.
								m_attackTimer = float.PositiveInfinity;
							}
						}
					}
				}
			}
		}

		private void onSpawnStartEventHandler(PankapuEventArgs args)
		{
			SpawnStartEvent spawnStartEvent = args.Event as SpawnStartEvent;

			if (spawnStartEvent.Target == Actor)
			{
				// Each limit is detached while keeping its world position, so it stays fixed in
				// the world while the worm moves.
				if (PatrolLeftLimit)
					PatrolLeftLimit.SetParent(null, true);

				if (PatrolRightLimit)
					PatrolRightLimit.SetParent(null, true);

				if (PatrolLeftLimit && PatrolRightLimit)
				{
					// The limits are swapped when reversed, so the left limit always has the
					// smaller x.
					if (PatrolLeftLimit.position.x > PatrolRightLimit.position.x)
					{
						Transform swap = PatrolRightLimit;
						
						PatrolRightLimit = PatrolLeftLimit;
						PatrolLeftLimit = swap;
					}
				}
			}
		}

		private void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
		{
			if (e.Data.Name == "sand")
				m_despawnCanMove = true;
		}
	}
}
