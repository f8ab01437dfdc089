/*
 * Defines an enemy actor that blocks frontal hits and is stunned when the player dodges through
 * it. A DodgeStart from the player, made while this actor is grounded and the player is in front,
 * arms a check. Each Run then starts a Dodge-reason DizzinessAction once the player is behind, and
 * after 0.5 s of that stun cuts the surprise animation short if the player comes back in front. A
 * WeaponHit handler marks frontal hits as blocked, and on despawn after death it stops the stun
 * and increments DeathVar when the main character did the kill.
 */
using UnityEngine;

namespace Pankapu
{
	public class ZoldateShield : MovableActor
	{
		/// <summary>
		/// Holds the name of an int game data variable, which is incremented by one per kill by the
		/// main character in despawnEndImpl.
		/// </summary>
		[GameDataVar(GameDataVarList.Var.EType.Int)]
		public string DeathVar;
		public int LifePoints = 100;
		public float DodgeStunDuration = 2.0f;
		public HittingWeapon ShieldMelee;
		public HittingWeapon ShieldCharge;
		public ZoldateShieldAnimator Animator;
		public LifePointsFeature LifePointsFeature { get; protected set; }
		private DizzinessAction m_dodgeDizzinessAction;
		/// <summary>
		/// Set while the player's dodge is in progress and started in front of this actor, and
		/// cleared by DodgeEnd or when the stun starts.
		/// </summary>
		private bool m_checkDodgeDizziness;
		/// <summary>
		/// Makes the early end of the surprise animation in Run fire at most once per stun.
		/// </summary>
		private bool m_dodgeDizzinnessInterrupted;
		
		public override EActorType ActorType { get { return EActorType.Enemy; } }
		public override EActorID ActorID { get { return EActorID.ZoldateShield; } }
		/// <summary>
		/// Any value at or below zero counts as dead, including negative values.
		/// </summary>
		public override bool IsDead { get { return LifePointsFeature.Value <= 0; } }

		#region MonoBehaviour
		
		/// <summary>
		/// The dizziness action is built once and reused: Target and Reason are fixed here, and
		/// only Source is set each time it starts.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			
			LifePointsFeature = new LifePointsFeature(this);
			
			m_dodgeDizzinessAction = new DizzinessAction();
			m_dodgeDizzinessAction.Target = this;
			m_dodgeDizzinessAction.Reason = EDizzinessReason.Dodge;
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			LifePointsFeature.Uninitialize();
			LifePointsFeature = null;
			ShieldMelee = null;
			ShieldCharge = null;
			Animator = null;
			m_dodgeDizzinessAction = null;
		}
		#endregion MonoBehaviour
		
		#region Actor
		
		protected override void Initialize()
		{
			// Resets life from LifePoints and clears both dodge flags, so a re-initialized actor
			// begins with no pending or interrupted stun.
			LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);
			m_checkDodgeDizziness = false;
			m_dodgeDizzinnessInterrupted = false;
		}
		
		#region MonoBehaviour
		
		protected override void OnEnable()
		{
			base.OnEnable();
			
			EventDispatcher.Singleton.addEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Indicator, new PankapuEventHandler(OnDodgeStartEventHandler));
			EventDispatcher.Singleton.addEventHandler(EEventType.DodgeEnd, EventDispatcher.EPriority.Indicator, new PankapuEventHandler(OnDodgeEndEventHandler));
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, new PankapuEventHandler(OnWeaponHitEventHandler));
			EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Invulnerability, new PankapuEventHandler(OnDizzinessStartEventHandler));
		}
		
		protected override void OnDisable()
		{
			base.OnDisable();
			
			EventDispatcher.Singleton.removeEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Indicator, new PankapuEventHandler(OnDodgeStartEventHandler));
			EventDispatcher.Singleton.removeEventHandler(EEventType.DodgeEnd, EventDispatcher.EPriority.Indicator, new PankapuEventHandler(OnDodgeEndEventHandler));
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, new PankapuEventHandler(OnWeaponHitEventHandler));
			EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Invulnerability, new PankapuEventHandler(OnDizzinessStartEventHandler));
		}
		
		#endregion MonoBehaviour
		
		public override void Run ()
		{
			base.Run ();
			// With the actor facing right at x=5, a player who starts a dodge at x=7 arms the
			// check, and once the player reaches x=3 the stun starts with the player as Source.
			if(m_checkDodgeDizziness)
			{
				if(( LookingToTheRight && Player.Singleton.Position.x < Position.x)
				  || (!LookingToTheRight && Player.Singleton.Position.x > Position.x))
				{
					m_dodgeDizzinessAction.Source = Player.Singleton;
					m_dodgeDizzinessAction.Start();
					m_dodgeDizzinnessInterrupted = false;
					m_checkDodgeDizziness = false;
				}
			}
			// Only the animation is ended early here; the DizzinessAction itself keeps running.
			if (m_dodgeDizzinessAction.IsRunning && !m_dodgeDizzinnessInterrupted && m_dodgeDizzinessAction.Timer > 0.5f)
			{
				if (LookingToTheRight?
				    Player.Singleton.Position.x > Position.x :
				    Player.Singleton.Position.x < Position.x)
				{
					m_dodgeDizzinnessInterrupted = true;
					Animator.EndSurpriseAnimation();
				}
			}
		}
		
		private void OnDodgeStartEventHandler(PankapuEventArgs args)
		{
			DodgeStartEvent e = args.Event as DodgeStartEvent;
			// The dodge must begin on the side this actor faces, so dodges that start behind it
			// never arm the stun.
			if(e.Actor == Player.Singleton && IsGrounded)
			{
				if(( LookingToTheRight && e.Actor.Position.x > Position.x)
				  || (!LookingToTheRight && e.Actor.Position.x < Position.x))
				{
					m_checkDodgeDizziness = true;
				}
			}
		}
		
		private void OnDodgeEndEventHandler(PankapuEventArgs args)
		{
			DodgeEndEvent e = args.Event as DodgeEndEvent;
			if(e.Actor == Player.Singleton)
			{
				// Disarming on DodgeEnd means the player must cross behind the actor before the
				// dodge finishes.
				m_checkDodgeDizziness = false;
			}
		}
		
		private void OnDizzinessStartEventHandler(PankapuEventArgs args)
		{
			DizzinnessStartEvent e = args.Event as DizzinnessStartEvent;
			// Cancels the pushback for dizziness caused by any weapon except BraveryRodeo;
			// dizziness with no weapon keeps it.
			if(e.Actor == this && e.Weapon && e.Weapon.WeaponID != EWeaponID.BraveryRodeo)
			{
				e.CausePushBack = false;
			}
		}
		
		private void OnWeaponHitEventHandler(PankapuEventArgs args)
		{
			WeaponHitEvent e = args.Event as WeaponHitEvent;
			if(e.Target == this)
			{
				switch(args.Priority)
					{
					case EventDispatcher.EPriority.Modifier:
					// Blocks only when not dizzy and the weapon is not one of the three listed
					// IDs, with the attacker in front. With forward (1,0) and self at x=0, an
					// owner at x=2 gives a dot of 2 and is blocked, while x=-2 gives -2 and is
					// not.
					if(!IsDizzy && e.Weapon.WeaponID != EWeaponID.BraveryRodeo && e.Weapon.WeaponID != EWeaponID.ArdourProximityMine && e.Weapon.WeaponID != EWeaponID.ArdourSuwataProximityMine
					   && Vector2.Dot(e.Weapon.Owner.Position - Position, ForwardDirection) > 0.0f)
					   {
						e.IsBlocked = true;
					}
					break;
				}
			}
		}
		#endregion Actor
		
		#region LevelSectionActor
		
		protected override void despawnStartImpl(DespawnStartEvent e)
		{
			base.despawnStartImpl(e);
			
			// The stun is stopped only for a dead actor; other despawns leave it running.
			if(IsDead)
			{
				m_dodgeDizzinessAction.Stop();
			}
		}
		
		protected override void despawnEndImpl(DespawnEndEvent e)
		{
			base.despawnEndImpl(e);
			
			if(IsDead)
			{
				LifePointsFeature.Uninitialize();
				// A kill by any other source leaves DeathVar unchanged.
				if(IsDeadSource != null && IsDeadSource.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
				{
					GameDataVarIncrementIntAction action = new GameDataVarIncrementIntAction(DeathVar,1);
					action.Start();
				}
			}
		}
		#endregion LevelSectionActor
	}
}
