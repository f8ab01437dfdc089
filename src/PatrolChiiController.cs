/*
 * Drives the summoning enemy each frame. Within WeaponRange of the player's hit bounds it starts
 * an attack or faces the player; outside that range it either ends a running attack through the
 * animator's recovery or walks between two x limits. The pause before the next attack starts when
 * the attack is launched, and all of compute except the pause timer is skipped while the recovery
 * plays. WeaponHit on this actor sets a flag that turns it toward the player on its next moving
 * frame.
 */
using System;
using UnityEngine;

namespace Pankapu
{
	public class PatrolChiiController : ActorController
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

		public PatrolChiiAnimator Animator;

		public float PatrolOffset;
		private PatrolChii m_actor;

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

			// With x = 10, PatrolSize 8 and PatrolOffset -2, the limits are 4 and 12.
			m_limitLeft = Position.x - (PatrolSize * 0.5f) + PatrolOffset;
			m_limitRight = Position.x + (PatrolSize * 0.5f) + PatrolOffset;
		}

		protected override void Awake()
		{
			base.Awake();
			m_actor = (Target as PatrolChii);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Behaviour = null;
			Animator = null;
			m_actor = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, OnWeaponHitEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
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

			// While the recovery plays nothing here is updated, so Behaviour.SpeedFactor keeps its
			// last value.
			if (!Animator.IsPlayingAttackRecover)
			{
				Bounds playerHitBounds = GameManager.Singleton.EnemyTarget.MainWeaponHitCollider.Bounds;
				bool playerDetected = (Vector2.Distance(playerHitBounds.center, m_actor.Weapon.Position) < WeaponRange) && GameManager.Singleton.EnemyTarget.IsInGame;
				if (playerDetected)
				{
					if (!m_actor.Weapon.IsAttacking && !m_pauseBetweenAttackTimerEnabled)
					{
						m_actor.Weapon.Use();
						m_pauseBetweenAttackTimer = 0f;
						// Timed from Use, so the random 2.5 to 3 second pause overlaps the attack
						// itself; because Weapon.IsAttacking also blocks, a new attack waits for
						// both.
						m_pauseBetweenAttackTimerDuration = UnityEngine.Random.Range(AttackMinDelay, AttackMaxDelay);
						m_pauseBetweenAttackTimerEnabled = true;
					}
					else
					{
						m_actor.SetOrientation(GameManager.Singleton.EnemyTarget.Position.x > Position.x);
					}
				}
				else if (m_actor.Weapon.IsAttacking)
				{
					// Leaving range ends the attack only through the recovery animation, whose end
					// calls Weapon.EndAttack; the guard above stops this from being retriggered
					// every frame.
					Animator.PlayAttackRecover();
				}
				else if (!m_actor.IsMoving)
				{
					m_actor.StartMovement();
				}
				if (m_actor.IsMoving)
				{
					if (m_turnToTarget)
					{
						m_actor.SetOrientation(GameManager.Singleton.EnemyTarget.Position.x > Position.x);
						m_turnToTarget = false;
					}

					// Flips only when beyond a limit and still facing outward, so it walks back in
					// without flipping every frame.
					if ((m_actor.Position.x < m_limitLeft && !LookingToTheRight) || (m_actor.Position.x > m_limitRight && LookingToTheRight))
					{
						m_actor.SetOrientation(!LookingToTheRight);
					}

					Behaviour.SpeedFactor = new Vector2(m_actor.LookingToTheRight ? 1f : -1f, Behaviour.SpeedFactor.y);
				}
				else
				{
					Behaviour.SpeedFactor = new Vector2(0f, 0f);
				}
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
