/*
 * Drives a patrolling, shooting enemy each frame. compute either faces and fires at the player
 * when the player's hit bounds are within WeaponRange of the weapon, or walks the actor back and
 * forth between two x limits. Two dispatcher events feed its state: AttackEnd for this weapon
 * starts a random pause before the next shot, and WeaponHit on this actor sets a one-shot flag
 * that turns it toward the player on its next moving frame.
 */
using System;
using UnityEngine;

namespace Pankapu
{
	public class GunChiiController : ActorController
	{
		public enum EPatrolType
		{
			Horizontal,
			Vertical
		}

		public float PatrolSize = 8f;
		public float WeaponRange = 8f;

		public float AttackMinDelay = 2.5f;
		public float AttackMaxDelay = 3f;

		public FlyingActorBehaviour Behaviour;

		public float PatrolOffset;
		private GunChii m_actor;

		/// <summary>
		/// Pause timer armed by onAttackEndEventHandler; while it is enabled, compute won't fire
		/// again.
		/// </summary>
		private bool m_pauseBetweenAttackTimerEnabled;
		private float m_pauseBetweenAttackTimer;
		private float m_pauseBetweenAttackTimerDuration;

		private bool m_turnToTarget;

		private float m_limitLeft;
		private float m_limitRight;

		protected override void initializeVars()
		{
			m_pauseBetweenAttackTimerEnabled = false;
			m_pauseBetweenAttackTimer = 0f;
			m_pauseBetweenAttackTimerDuration = 0f;

			m_turnToTarget = false;

			// Limits are centred on the position at the moment initializeVars runs and shifted by
			// PatrolOffset; e.g. x = 10, PatrolSize 8, offset 1 gives 7 and 15.
			m_limitLeft = Position.x - (PatrolSize * 0.5f) + PatrolOffset;
			m_limitRight = Position.x + (PatrolSize * 0.5f) + PatrolOffset;
		}

		protected override void Awake()
		{
			base.Awake();
			m_actor = (Target as GunChii);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Behaviour = null;
			m_actor = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);

			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, OnWeaponHitEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);

			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, OnWeaponHitEventHandler);
		}

		protected override void compute(float deltaTime)
		{
			if (m_pauseBetweenAttackTimerEnabled)
			{
				m_pauseBetweenAttackTimer += deltaTime;
				if (m_pauseBetweenAttackTimer >= m_pauseBetweenAttackTimerDuration)
				{
					m_pauseBetweenAttackTimerEnabled = false;
				}
			}

			Bounds playerHitBounds = GameManager.Singleton.EnemyTarget.MainWeaponHitCollider.Bounds;
			// Distance runs from the weapon, not the actor body, to the centre of the player's hit
			// bounds; a player that isn't in game is never detected.
			bool playerDetected = (Vector2.Distance(playerHitBounds.center, m_actor.Weapon.Position) < WeaponRange) && GameManager.Singleton.EnemyTarget.IsInGame;
			if (playerDetected)
			{
				m_actor.SetOrientation(GameManager.Singleton.EnemyTarget.Position.x > Position.x);

				if (!m_actor.Weapon.IsAttacking && !m_pauseBetweenAttackTimerEnabled)
				{
					m_actor.Weapon.Use();
				}
			}
			else if (!m_actor.IsMoving && !m_actor.Weapon.IsAttacking && PatrolSize > 0f)
			{
				// Patrol resumes only once no attack is running; a PatrolSize of 0 keeps the actor
				// still.
				m_actor.StartMovement();
			}
			if (m_actor.IsMoving)
			{
				if (m_turnToTarget)
				{
					m_actor.SetOrientation(GameManager.Singleton.EnemyTarget.Position.x > Position.x);
					m_turnToTarget = false;
				}

				// Reverses only when past a limit and still facing outward, so the actor doesn't
				// flip every frame while it walks back inside.
				if ((m_actor.Position.x < m_limitLeft && !LookingToTheRight) || (m_actor.Position.x > m_limitRight && LookingToTheRight))
				{
					m_actor.SetOrientation(!LookingToTheRight);
				}

				// Only the x sign is set from orientation; y keeps whatever the behaviour already
				// had.
				Behaviour.SpeedFactor = new Vector2(m_actor.LookingToTheRight ? 1f : -1f, Behaviour.SpeedFactor.y);
			}
			else
			{
				Behaviour.SpeedFactor = new Vector2(0f, 0f);
			}
		}

		private void onAttackEndEventHandler(PankapuEventArgs args)
		{
			var e = (args.Event as AttackEndEvent);
			if (e.Weapon == m_actor.Weapon)
			{
				m_pauseBetweenAttackTimer = 0f;
				// A fresh delay is drawn after each attack, between 2.5 and 3 seconds with the
				// defaults, and counted with compute's deltaTime.
				m_pauseBetweenAttackTimerDuration = UnityEngine.Random.Range(AttackMinDelay, AttackMaxDelay);
				m_pauseBetweenAttackTimerEnabled = true;
			}
		}

		private void OnWeaponHitEventHandler(PankapuEventArgs args)
		{
			WeaponHitEvent e = (args.Event as WeaponHitEvent);
			if (e.Target == m_actor)
			{
				m_turnToTarget = true;
			}
		}
	}
}
