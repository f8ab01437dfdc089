/*
 * Drives a sword enemy that walks toward the enemy target, attacks with its ground or air sword
 * when the target's weapon hit box spans the sword's height, and sometimes blocks incoming
 * attacks. Each compute tick advances a block timer, which keeps a block up for at least
 * MinBlockTime, and an attack timer, which pauses attacking for AttackDelay after the last combo
 * hit. Dispatcher AttackStart and AttackEnd events and the animator's comboStart event set the
 * shared m_attack, timer flags and m_weaponBlocked list that compute reads.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine;

namespace Pankapu
{
    public class GhostBraveryController : RunnerBasicController<GhostBravery>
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
        /// The distance from where it start the attack.
        /// </summary>
        public float AttackDistance = 2.5f;

        /// <summary>
        /// The minimum time it blocks.
        /// </summary>
        public float MinBlockTime = 1; //sec
		/// <summary>
		/// The ratio of possibility to block.
		/// </summary>
		[Range(0,1)]
		public float BlockRatio = 0.5f; //probability per 1

		/// <summary>
		/// A block is only considered for attacks whose WeaponID appears here; an empty array means
		/// the actor never blocks.
		/// </summary>
		public EWeaponID[] WeaponsToBlock;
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
		/// <summary>
		/// The block timer start?
		/// </summary>
		private bool m_blockTimerEnabled;
		/// <summary>
		/// The time it has passed since the start of the block.
		/// </summary>
		private float m_blockTimer;
		/// <summary>
		/// The weapons to blocks.
		/// </summary>
		private List<AbstractWeapon> m_weaponBlocked = new List<AbstractWeapon>();
        // *** PROPERTIES

        // *** CONSTRUCTORS
        // *** MONOBEHAVIOUR CALLBACKS
		protected override void Awake()
		{
			base.Awake();
			// Subscribed for the object's lifetime rather than per enable; comboStart events
			// re-arm m_attack.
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
			m_weaponBlocked = null;
		}
        // *** PUBLIC

        // *** PROTECTED
		protected override void initializeVars()
		{
			m_attack = true;
			m_attackTimerEnabled = false;
			m_attackTimer = 0;
			m_blockTimerEnabled = false;
			m_blockTimer = 0;
			m_weaponBlocked.Clear();
		}
		protected override void OnEnable()
		{
			base.OnEnable();
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
		}
		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
		}

		protected override void compute(float deltaTime)
		{
			//block
			if(m_blockTimerEnabled)
			{
				m_blockTimer += deltaTime;
				if(m_blockTimer > MinBlockTime)
				{
					m_blockTimerEnabled = false;
					// The block only ends here when every blocked attack has already ended;
					// otherwise onAttackEndEventHandler ends it once the list empties. With
					// MinBlockTime 1, an attack ending at 0.4 s keeps the block up until the first
					// tick after 1 s.
					if(Actor.IsBlocking && m_weaponBlocked.Count==0)
					{
						Actor.EndBlock();
					}
				}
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
			// Facing and walking change only while neither sword is attacking; while blocking it
			// still turns toward the target but does not walk.
			if(!Actor.GroundSword.IsAttacking && !Actor.AirSword.IsAttacking)
			{
				LookingToTheRight = target.Position.x > Position.x;
				if(!Actor.IsBlocking)
				{
					// Walks while the horizontal gap exceeds AttackDistance, and stops at a ledge
					// or wall or once within range.
					if(Mathf.Abs(target.Position.x - Position.x) > AttackDistance)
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
						}
					}
					else
					{
						Actor.EndMovement();
					}
				}
			}

			if(!Actor.IsMoving && !Actor.IsBlocking)
			{
				ComboWeapon w = Actor.IsGrounded ? Actor.GroundSword : Actor.AirSword;
				// The sword's y must lie strictly between the bottom and top of the target's
				// weapon hit box, or no attack is tried.
				if(target.MainWeaponHitCollider.Bounds.min.y < w.Position.y)
				{
					if(target.MainWeaponHitCollider.Bounds.max.y > w.Position.y) //in same y axis
					{
						if(m_attack)
						{
							// On the last combo step (index 2 when MaxCombo is 3) the cooldown
							// starts, so after that hit m_attack is re-armed only once AttackDelay
							// has passed.
							if(w.CurrentComboIndex == w.MaxCombo - 1)
							{
								m_attackTimerEnabled = true;
								m_attackTimer = 0;
							}
							w.Use();
							// If Use started an attack, m_attack stays false until a comboStart
							// animation event or the cooldown re-arms it.
							m_attack = !w.IsAttacking;
						}
					}
				}
			}
		}

		// *** PRIVATE
		private void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
		{
			if(e.Data.Name == "comboStart")
			{
				// While the cooldown runs, comboStart does not re-arm, leaving the timer in
				// compute to decide.
				if(!m_attackTimerEnabled)
				{
					m_attack = true;
				}
			}
		}
		private void onAttackStartEventHandler(PankapuEventArgs args)
		{
			AttackStartEvent e = args.Event as AttackStartEvent;
			// Only attacks from the enemy target are considered, and only while this actor is not
			// frozen and is not swinging either sword.
			if(!Actor.IsFreezing && e.Weapon.Owner==GameManager.Singleton.EnemyTarget && !Actor.GroundSword.IsAttacking && !Actor.AirSword.IsAttacking)
			{
				int weaponIndex = System.Array.IndexOf(WeaponsToBlock, e.Weapon.WeaponID);
				// BlockRatio is the chance per listed attack: 0 never blocks, 0.5 blocks about
				// half of them.
				if(weaponIndex != -1 && Random.Range(0f, 1f) < BlockRatio)
				{
					// The minimum-time timer restarts only when a new block begins, so overlapping
					// attacks do not extend it.
					if(!Actor.IsBlocking)
					{
						m_blockTimer = 0;
						m_blockTimerEnabled = true;
					}
					Actor.StartBlock();
					// A weapon that starts twice is added twice and needs two matching AttackEnd
					// events to leave the list.
					m_weaponBlocked.Add(e.Weapon);
				}
			}
		}
		private void onAttackEndEventHandler(PankapuEventArgs args)
		{
			AttackEndEvent e = args.Event as AttackEndEvent;
			if(GameManager.Singleton && e.Weapon.Owner == GameManager.Singleton.EnemyTarget && m_weaponBlocked.Remove(e.Weapon))
			{
				if(m_weaponBlocked.Count==0)
				{
					if(!m_blockTimerEnabled)
					{
						Actor.EndBlock();
					}
				}
			}
			else if(e.Weapon.Owner == Actor)
			{
				// Own attack ended while not re-armed and with no cooldown running: starts the
				// AttackDelay cooldown before the next attack.
				if(!m_attack && !m_attackTimerEnabled)
				{
					m_attackTimerEnabled = true;
					m_attackTimer = 0;
				}
			}
		}
    }
}
