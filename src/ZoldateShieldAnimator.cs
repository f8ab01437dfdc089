/*
 * Drives the Spine animations of a ZoldateShield: charge startup, loop and end, melee attacks, a
 * guard on blocked hits, death, the invoked-spawn reveal and a "surprise" sequence for dodge
 * dizziness. The inherited BlockingAnimationCount works as a counter: each handler that starts an
 * uninterruptible animation raises it and a matching end lowers it, and LateRun chooses fall or
 * idle animations only at zero. m_guardCount and m_chargeEndCount record how many decrements the
 * guard and charge-end animations still owe, so an animation end lowers the count only when owed.
 * A timer started with dodge dizziness plays the surprise end animation early enough to finish
 * near DodgeStunDuration.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

namespace Pankapu
{
	public class ZoldateShieldAnimator : DizzyActorAnimator
	{
		public GravityActorMovementBehaviour Behaviour;
		public ZoldateShieldController Controller;
		public SkeletonAnimation Body;
		public GameObject BrakeFX;
		[Header ("SpawnFX")]
		public Transform SpawnFxPosition;
		public Vector3 SpawnFxScale = Vector3.one;
		private EnemySpawnFx m_spawnFx;
		public ZoldateShield ZoldateShield { get; protected set; }
		/// <summary>
		/// Looked up from the skeleton data on first read and cached, so Skeleton must already be
		/// set, which Awake does.
		/// </summary>
		public float SurpriseEndAnimationDuration
		{
			get
			{
				if(!m_surpriseEndAnimationDurationCached)
				{
					m_surpriseEndAnimationDurationCached = true;
					m_surpriseEndAnimationDuration = Skeleton.skeleton.Data.FindAnimation(ANIMATION_NAME_SURPRISE_END).Duration;
				}
				return m_surpriseEndAnimationDuration;
			}
		}
		private bool m_surpriseEndAnimationDurationCached = false;
		private float m_surpriseEndAnimationDuration;
		public bool IsCharging { get; private set; }
		public bool IsBlocking { get; private set; }
		private bool m_hasDodgeDizziness;
		private const string GUARD_ANIMATION = "OK_guard";
		private const string ANIMATION_NAME_CHARGE_STARTUP = "OK_Charge_01_startup";
		private const string ANIMATION_NAME_CHARGE_LOOP = "OK_Charge_02_loop";
		private const string ANIMATION_NAME_CHARGE_END = "OK_Charge_03_end";
		private const string ANIMATION_NAME_SURPRISE_STARTUP = "OK_Surprise_01_startup";
		private const string ANIMATION_NAME_SURPRISE_LOOP = "OK_Surprise_02_loop";
		private const string ANIMATION_NAME_SURPRISE_END = "OK_Surprise_03_end";
		private const string ANIMATION_NAME_SURPRISE_HIT = "OK_Surprise_hit";
		/// <summary>
		/// The sequence plays the startup animation once, then loops; the hit variant below swaps
		/// the startup for the hit animation.
		/// </summary>
		private ActorAnimator.AnimationInfo[] m_surpriseAnimations = new ActorAnimator.AnimationInfo[]{
			new ActorAnimator.AnimationInfo (ANIMATION_NAME_SURPRISE_STARTUP,false,0.0f,0.0f),
			new ActorAnimator.AnimationInfo (ANIMATION_NAME_SURPRISE_LOOP,true,0.0f,0.0f)
		};
		private ActorAnimator.AnimationInfo[] m_surpriseAnimationsHit = new ActorAnimator.AnimationInfo[]{
			new ActorAnimator.AnimationInfo (ANIMATION_NAME_SURPRISE_HIT,false,0.0f,0.0f),
			new ActorAnimator.AnimationInfo (ANIMATION_NAME_SURPRISE_LOOP,true,0.0f,0.0f)
		};
		private bool m_dodgeDizzinessTimerEnabled;
		private float m_dodgeDizzinessTimer;
		/// <summary>
		/// Counts charge-end animations still owing a BlockingAnimationCount decrement from the
		/// charge loop.
		/// </summary>
		private int m_chargeEndCount;
		/// <summary>
		/// Counts guard animations still owing a BlockingAnimationCount decrement.
		/// </summary>
		private int m_guardCount;
		
		#region MonoBehaviour
		
		protected override void initializeVars()
		{
			m_dodgeDizzinessTimerEnabled = false;
			m_hasDodgeDizziness = false;
			m_chargeEndCount = 0;
			m_guardCount = 0;
		}
		
		protected override void Awake()
		{
			base.Awake();
			// Points the inherited Skeleton at Body; the surprise duration lookup and the spawn
			// MeshRenderer toggles read it.
			Skeleton = Body;
			ZoldateShield = Actor as ZoldateShield;
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			Behaviour = null;
			Controller = null;
			Body = null;
			BrakeFX = null;
			SpawnFxPosition = null;
			m_spawnFx = null;
			ZoldateShield = null;
		}
		#endregion MonoBehaviour
		
		#region BaseMonoBehaviour
		
		protected override void OnEnable()
		{
			base.OnEnable();
			
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Display, new PankapuEventHandler(OnAttackPreparationStartEventHandler));
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Display, new PankapuEventHandler(OnAttackPreparationEndEventHandler));
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, new PankapuEventHandler(OnAttackStartEventHandler));
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, new PankapuEventHandler(OnAttackEndEventHandler));
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, new PankapuEventHandler(OnWeaponHitEventHandler));
		}
		
		protected override void OnDisable()
		{
			base.OnDisable();
			
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Display, new PankapuEventHandler(OnAttackPreparationStartEventHandler));
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Display, new PankapuEventHandler(OnAttackPreparationEndEventHandler));
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, new PankapuEventHandler(OnAttackStartEventHandler));
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, new PankapuEventHandler(OnAttackEndEventHandler));
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, new PankapuEventHandler(OnWeaponHitEventHandler));
		}
		#endregion BaseMonoBehaviour
		
		public override void Run()
		{
			base.Run ();
			
			if(m_dodgeDizzinessTimerEnabled)
			{
				m_dodgeDizzinessTimer +=  Time.deltaTime;
				// With DodgeStunDuration 2.0 and an end animation of 0.5 s, the end starts once
				// the timer passes 1.5 s and so finishes near 2.0 s.
				if(m_dodgeDizzinessTimer > ZoldateShield.DodgeStunDuration - SurpriseEndAnimationDuration)
				{
					EndSurpriseAnimation();
				}
			}
		}

		/// <summary>
		/// Also called by ZoldateShield.Run to end the stun animation early; disabling the timer
		/// keeps Run from replaying the end animation every frame.
		/// </summary>
		public void EndSurpriseAnimation()
		{
			PlayAnimation(ANIMATION_NAME_SURPRISE_END, false, 0.0f, 0.0f);
			m_dodgeDizzinessTimerEnabled = false;
		}
		
		public override void LateRun()
		{
			base.LateRun();
			
			// Fall and idle choices apply only when nothing is despawning, dizzy or holding a
			// blocking animation.
			if(!MovableActor.IsDespawning && !MovableActor.IsDizzy)
			{
				if(BlockingAnimationCount == 0)
				{
					if(!MovableActor.IsGrounded)
					{
						// A downward velocity beyond 2 units per second switches to the looping
						// fall animation, unless it is already playing.
						if(Behaviour.LocalVelocity.y < -2.0f && Skeleton.AnimationName != JUMP_FALL)
						{
							PlayAnimation(JUMP_FALL,true,0.0f,0.0f);
						}
					}
					else if(Mathf.Abs(Behaviour.LocalVelocity.x) < 0.01f && !Controller.IsRunning)
					{
						if(CurrentTrackEntry == null || CurrentTrackEntry.Animation.Name != STATIC)
						{
							PlayAnimation(IdleAnimation,true,0.0f,0.0f);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// The melee attack is ended by the end of whatever animation just finished, while it is
		/// still attacking.
		/// </summary>
		protected override void onAnimationEndEventHandler(TrackEntry trackEntry)
		{
			base.onAnimationEndEventHandler(trackEntry);
			string animation = trackEntry.Animation.Name;
			if(ZoldateShield.ShieldMelee.IsAttacking)
			{
				ZoldateShield.ShieldMelee.EndAttackById(GetBaseAttackId(false));
			}
			if(animation == GUARD_ANIMATION)
			{
				IsBlocking = false;
				// The guard count guards the decrement, so a guard animation not started by
				// OnWeaponHitEventHandler never lowers BlockingAnimationCount.
				if(m_guardCount > 0)
				{
					m_guardCount--;
					BlockingAnimationCount--;
				}
			}
			if(animation == DEATH)
			{
				// The death animation's end finishes the despawn started in despawnStartImpl.
				Actor.EndDespawn();
			}
			if(animation == ANIMATION_NAME_CHARGE_END)
			{
				IsCharging = false;
				if(m_chargeEndCount > 0)
				{
					m_chargeEndCount--;
					BlockingAnimationCount--;
				}
			}
		}
		
		private void OnAttackPreparationStartEventHandler(PankapuEventArgs args)
		{
			AttackPreparationStartEvent e = args.Event as AttackPreparationStartEvent;
			if(e.Weapon.Owner == Actor)
			{
				// This increment is matched by the decrement in
				// OnAttackPreparationEndEventHandler.
				BlockingAnimationCount++;
				PlayAnimation(ANIMATION_NAME_CHARGE_STARTUP, false, 0.0f, 0.0f);
			}
		}
		
		private void OnAttackPreparationEndEventHandler(PankapuEventArgs args)
		{
			AttackPreparationEndEvent e = args.Event as AttackPreparationEndEvent;
			if(e.Weapon.Owner == Actor)
			{
				BlockingAnimationCount--;
			}
		}
		
		private void OnAttackStartEventHandler(PankapuEventArgs args)
		{
			AttackStartEvent e = args.Event as AttackStartEvent;
			if(e.Weapon.Owner == Actor)
			{
				switch(args.Priority)
					{
					case EventDispatcher.EPriority.Display:
					if(e.Weapon == ZoldateShield.ShieldMelee)
					{
						// This melee increment is matched by the decrement in
						// OnAttackEndEventHandler.
						BlockingAnimationCount++;
						PlayBaseAttack(e.AttackId, e.Combo);
					}
					else if(e.Weapon == ZoldateShield.ShieldCharge)
					{
						// The charge loop's increment is repaid either right away at attack end if
						// dizzy, or when the charge-end animation finishes via m_chargeEndCount.
						IsCharging = true;
						BlockingAnimationCount++;
						PlayAnimation(ANIMATION_NAME_CHARGE_LOOP, true, 0.0f, 0.0f);
					}
					break;
				}
			}
		}
		
		private void OnAttackEndEventHandler(PankapuEventArgs args)
		{
			AttackEndEvent e = args.Event as AttackEndEvent;
			if(e.Weapon.Owner == Actor)
			{
				switch(args.Priority)
					{
					case EventDispatcher.EPriority.Display:
					if(e.Weapon == ZoldateShield.ShieldMelee)
					{
						BlockingAnimationCount--;
					}
					else if(e.Weapon == ZoldateShield.ShieldCharge)
					{
						if(Actor.IsDizzy)
						{
							IsCharging = false;
							BlockingAnimationCount--;
						}
						else if (!Actor.IsDead)
						{
							// BrakeFX is optional and only enabled when assigned.
							if(BrakeFX)
							{
								BrakeFX.SetActive(true);
							}
							m_chargeEndCount++;
							PlayAnimation(ANIMATION_NAME_CHARGE_END, false, 0.0f, 0.0f);
						}
					}
					break;
				}
			}
		}
		
		private void OnWeaponHitEventHandler(PankapuEventArgs args)
		{
			WeaponHitEvent e = args.Event as WeaponHitEvent;
			if(e.Target == Actor)
			{
				switch(args.Priority)
					{
					case EventDispatcher.EPriority.Display:
					// A guard starts only on a blocked hit while neither weapon is attacking and
					// no guard is already playing, so overlapping blocks do not stack.
					if (e.IsBlocked && !ZoldateShield.ShieldMelee.IsAttacking && !ZoldateShield.ShieldCharge.IsAttacking && !IsBlocking)
					{
						m_guardCount++;
						BlockingAnimationCount++;
						IsBlocking = true;
						PlayAnimation(GUARD_ANIMATION, false, 0.0f, 0.0f);
					}
					break;
				}
			}
		}
		
		protected override void startSpawnImpl(SpawnStartEvent e)
		{
			base.startSpawnImpl(e);
			
			// An invoked spawn hides the mesh until the spawn FX raises DisplayBody; other spawn
			// IDs rely on the base behaviour alone.
			if(e.SpawnID == SPAWN_ID_INVOKED)
			{
				Skeleton.GetComponent<MeshRenderer>().enabled = false;
				m_spawnFx = EnemySpawnFxManager.Singleton.Display(SpawnFxPosition.position, SpawnFxScale, Actor);
				m_spawnFx.DisplayBody += new System.EventHandler(onSpawnFxDisplayBodyEventHandler);
				m_spawnFx.gameObject.SetActive(true);
			}
		}
		
		private void onSpawnFxDisplayBodyEventHandler(object sender, System.EventArgs e)
		{
			// Unsubscribing and dropping the reference makes one FX reveal the body and end the
			// spawn once.
			m_spawnFx.DisplayBody -= new System.EventHandler(onSpawnFxDisplayBodyEventHandler);
			m_spawnFx = null;
			
			Skeleton.GetComponent<MeshRenderer>().enabled = true;
			
			Actor.EndSpawn();
		}
		
		protected override void despawnStartImpl(DespawnStartEvent e)
		{
			m_dodgeDizzinessTimerEnabled = false;
			if(e.DespawnID.Equals(DESPAWN_ID_DEATH))
			{
				// The death animation's end then calls EndDespawn in onAnimationEndEventHandler.
				BlockingAnimationCount++;
				PlayAnimation(DEATH, false, 0.0f, 0.0f);
			}
		}
		
		protected override void startDizziness(DizzinnessStartEvent e, out bool stopDizzinessAtAnimationEnd, out string animation)
		{
			// A Dodge-reason stun plays the surprise sequence and starts the timer, reporting
			// SURPRISE_END as the animation whose end stops the dizziness.
			if(e.Reason == EDizzinessReason.Dodge)
			{
				m_hasDodgeDizziness = true;
				m_dodgeDizzinessTimerEnabled = true;
				m_dodgeDizzinessTimer = 0.0f;
				stopDizzinessAtAnimationEnd = true;
				animation = ANIMATION_NAME_SURPRISE_END;
				BlockingAnimationCount++;
				PlayAnimations(m_surpriseAnimations);
			}
			else if(m_hasDodgeDizziness)
			{
				stopDizzinessAtAnimationEnd = true;
				animation = ANIMATION_NAME_SURPRISE_HIT;
				BlockingAnimationCount++;
				PlayAnimations(m_surpriseAnimationsHit);
			}
			else
			{
				base.startDizziness(e, out stopDizzinessAtAnimationEnd, out animation);
			}
		}
		
		protected override void endDizziness(DizzinnessEndEvent e)
		{
			base.endDizziness(e);
			
			// Repays the increment made for a Dodge-reason stun and clears the dodge state.
			if(e.Reason == EDizzinessReason.Dodge)
			{
				m_hasDodgeDizziness = false;
				m_dodgeDizzinessTimerEnabled = false;
				BlockingAnimationCount--;
			}
		}
	}
}
