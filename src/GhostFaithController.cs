/*
 * Drives an enemy that keeps its distance from the enemy target: it backs away when closer than
 * MinDistance after a short reaction delay, walks toward the target when the x gap exceeds
 * MaxDistance, and otherwise stands facing it. When backing away meets a ledge or wall it may
 * teleport six units by despawning with the teleport ID; the despawn end handler sets
 * m_teleportSpawn and Run then spawns it at the stored point. It attacks when the weapon can reach
 * the target's hit box, and otherwise jumps if the target is reachable from jump height.
 */
using UnityEngine;
using Spine;

namespace Pankapu
{
    public class GhostFaithController : RunnerBasicController<GhostFaith>
    {
		// *** CONSTANTS
		// *** INSPECTOR
		/// <summary>
		/// The animator.
		/// </summary>
		public ActorAnimator Animator;

        /// <summary>
        /// The delay before that attack again.
        /// </summary>
        public float AttackDelay = 2;
		/// <summary>
		/// Attacks are paused for this many seconds after the controlled Target starts a dizziness
		/// event.
		/// </summary>
		public float DizzyAttackDelay = 1;

        /// <summary>
        /// The movement reaction duration.
        /// </summary>
		public float MovementReactionDuration = 0.2f; //sec

        /// <summary>
        /// The maximum distance to target.
        /// </summary>
        public float MaxDistance = 10f;
        /// <summary>
        /// The minimum distance to target.
        /// </summary>
        public float MinDistance = 4;

		public bool AllowTeleport = true;
		public LayerMask ObstacleLayer;
		// *** MEMBERS
		/// <summary>
		/// Did it attacked?
		/// </summary>
		private bool m_attack;
		/// <summary>
		/// The attack timer start?
		/// </summary>
		private bool m_attackTimerEnabled;
		/// <summary>
		/// The time it has passed since the attack.
		/// </summary>
		private float m_attackTimer;

		private bool m_dizzyTimerEnabled;
		private float m_dizzyTimer;

		private bool m_teleportSpawn;
		private Vector3 m_teleportTargetPosition;

		private bool m_movementReactionTimerEnabled;
		private float m_movementReactionTimer;
        // *** PROPERTIES

        // *** CONSTRUCTORS
        // *** MONOBEHAVIOUR CALLBACKS
		protected override void Awake()
		{
			base.Awake();
			Animator.AnimationEvent += onAnimationEvent;
		}
		protected override void OnDestroy()
		{
			base.OnDestroy();
			if(Animator)
			{
				Animator.AnimationEvent -= onAnimationEvent;
			}
			Animator = null;
		}
        // *** PUBLIC

        // *** PROTECTED
		protected override void OnEnable()
		{
			base.OnEnable();
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Condition, onDizzinessStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.DespawnEnd, EventDispatcher.EPriority.Condition, onDespawnEndEventHandler);
		}
		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Condition, onDizzinessStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnEnd, EventDispatcher.EPriority.Condition, onDespawnEndEventHandler);
		}

		protected override void initializeVars()
		{
			m_attack = true;
			m_attackTimerEnabled = false;
			m_attackTimer = 0;
			m_dizzyTimer = 0;
			m_dizzyTimerEnabled = false;
			m_teleportSpawn = false;
		}

		public override void Run()
		{
			base.Run();
			// The teleport spawn is deferred from the despawn end handler to Run; WarpToGround is
			// off so the actor appears at the exact stored point.
			if(m_teleportSpawn)
			{
				Actor.ClearGround();
				SpawnAction spawnAction = ActionPool<SpawnAction>.GetAction();
				spawnAction.Target = Actor;
				spawnAction.LookupSpawnID = GhostFaithAnimator.SPAWN_ID_TELEPORT;
				spawnAction.Position = m_teleportTargetPosition;
				spawnAction.WarpToGround = false;
				spawnAction.Start();
				m_teleportSpawn = false;
			}
		}

		protected override void compute(float deltaTime)
		{
			if(m_dizzyTimerEnabled)
			{
				m_dizzyTimer += deltaTime;
				// Dizziness blocks attacks until DizzyAttackDelay passes; with 1 s the first
				// attack may come on the tick after 1 s.
				if(m_dizzyTimer > DizzyAttackDelay)
				{
					m_dizzyTimerEnabled = false;
				}
			}
			if(m_movementReactionTimerEnabled)
			{
				// The reaction timer only counts up here; it is zeroed when a new reaction starts
				// and disabled in the middle distance band.
				m_movementReactionTimer += deltaTime;
			}
			//attack
			if(m_attackTimerEnabled)
			{
				m_attackTimer += deltaTime;
				if(m_attackTimer > AttackDelay)
				{
					m_attackTimerEnabled = false;
					m_attack = true;
				}
			}

			Actor target = GameManager.Singleton.EnemyTarget;
			if(!Actor.GroundWeapon.IsAttacking && !Actor.AirWeapon.IsAttacking && Actor.IsGrounded && !Actor.IsJumping)
			{
				// This check uses the distance on both axes, while the far check below uses only
				// the x gap.
				if(Vector2.Distance(target.Position, Position) < MinDistance)
				{
					if(!m_movementReactionTimerEnabled && !Actor.IsMoving) {
						m_movementReactionTimerEnabled = true;
						m_movementReactionTimer = 0;
					}
					// With MovementReactionDuration 0.2, backing away starts on the first tick
					// after 0.2 s, or at once if already moving.
					if(m_movementReactionTimer > MovementReactionDuration || Actor.IsMoving)
					{
						bool wasLookingToTheRight = LookingToTheRight;
						// Faces away from the target; if that flips the facing, movement stops
						// this tick and resumes on a later tick once facing is unchanged.
						LookingToTheRight = target.Position.x < Position.x;
						if(LookingToTheRight == wasLookingToTheRight) //if it looks to the target after waiting
						{
							if(!Behaviour.WillFallForward && !Behaviour.CollisionForward)
							{
								if(!Actor.IsMoving)
								{
									Actor.StartMovement();
								}
								Move();
							}
							else
							{
								Actor.EndMovement();
								if(AllowTeleport)
								{
									// This branch is reached only when WillFallForward or
									// CollisionForward is set, so direction is false and the point
									// lies six units behind the facing, on the target's side.
									bool direction = Behaviour.WillFallForward || Behaviour.CollisionForward ? false : true;
									m_teleportTargetPosition = direction ? Position + (Vector3)Actor.ForwardDirection*6 : Position - (Vector3)Actor.ForwardDirection*6;
									Vector3 size = Target.PositionColliderBounds.size;
									// The test box spans the collider width centred on the point,
									// from 0.1 above it up to the collider height; for size (1, 2)
									// at (10, 0) it is (9.5, 0.1) to (10.5, 2). The teleport
									// starts only if no ObstacleLayer collider overlaps it.
									if(!Physics2D.OverlapArea(m_teleportTargetPosition + new Vector3(-size.x*0.5f, 0.1f), m_teleportTargetPosition + new Vector3(size.x*0.5f, size.y), ObstacleLayer))
									{
										Actor.StartDespawn(GhostFaithAnimator.DESPAWN_ID_TELEPORT);
									}
								}
							}
						}
						else
						{
							Actor.EndMovement();
						}
					}
				}
				else if(Mathf.Abs(target.Position.x - Position.x) > MaxDistance)
				{
					LookingToTheRight = target.Position.x > Position.x;
					if(!Behaviour.WillFallForward && !Behaviour.CollisionForward)
					{
						if(!Actor.IsMoving)
						{
							Actor.StartMovement();
						}
						Move();
					}
					else
					{
						Actor.EndMovement();
					}
				}
				else //if it is to near
				{
					// Clearing the reaction state makes a later approach wait the full duration
					// again.
					m_movementReactionTimerEnabled = false;
					Actor.EndMovement();
					LookingToTheRight = target.Position.x > Position.x;
				}

			}
			if(!Actor.IsMoving)
			{
				FaithBaseWeapon w = Actor.IsGrounded ? Actor.GroundWeapon : Actor.AirWeapon;
				if(m_attack && !m_dizzyTimerEnabled)
				{
					Bounds hitbox = target.MainWeaponHitCollider.Bounds;
					// Aims at the bottom of the hit box's near side; with self at x 0 and a box
					// spanning x 5 to 6 and y 0 to 2, the point is (5, 0).
					Vector3 targetPosition = new Vector3(Position.x < target.Position.x ? hitbox.min.x : hitbox.max.x, hitbox.min.y);
					bool canReachPosition = w.CanReachPosition(targetPosition);
					if(canReachPosition)
					{
						if(w.CurrentComboIndex == w.MaxCombo - 1)
						{
							m_attackTimerEnabled = true;
							m_attackTimer = 0;
						}
						w.Use();
						m_attack = !w.IsAttacking;
					}
					else if(w.CanReachPosition(w.Position + new Vector3(0, Behaviour.AppliedJumpHeight), targetPosition))
					{
						Actor.StartJump(true);
					}
				}
			}
		}

        // *** PRIVATE
		private void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
		{
			if(e.Data.Name == "comboStart")
			{
				// comboStart re-arms the next combo hit unless the cooldown is running.
				if(!m_attackTimerEnabled)
				{
					m_attack = true;
				}
			}
		}

		private void onAttackEndEventHandler(PankapuEventArgs args)
		{
			AttackEndEvent e = args.Event as AttackEndEvent;
			if(e.Weapon.Owner == Actor)
			{
				// Starts the cooldown after an own attack ends, unless already re-armed or already
				// cooling down.
				if(!m_attack && !m_attackTimerEnabled)
				{
					m_attackTimerEnabled = true;
					m_attackTimer = 0;
				}
			}
		}

		private void onDizzinessStartEventHandler(PankapuEventArgs args)
		{
			DizzinnessStartEvent e = args.Event as DizzinnessStartEvent;
			if(Target == e.Actor)
			{
				m_dizzyTimerEnabled = true;
				m_dizzyTimer = 0;
			}
		}
		private void onDespawnEndEventHandler(PankapuEventArgs args)
		{
			DespawnEndEvent e = args.Event as DespawnEndEvent;
			if(e.Target == Actor)
			{
				switch(args.Priority)
				{
				case EventDispatcher.EPriority.Condition:
					// Only the teleport despawn sets the flag that Run acts on.
					if(e.DespawnID == GhostFaithAnimator.DESPAWN_ID_TELEPORT)
					{
						m_teleportSpawn = true;
					}
					break;
				}
			}
		}
    }
}
