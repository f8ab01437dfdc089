/*
 * Defines the player character: it holds its life and action points, switches between a collection
 * of aegis objects and forwards attack input to the current one, and reacts to game events through
 * a shared event dispatcher. Awake registers the object as the singleton and main character,
 * Initialize loads saved stats and the selected aegis, and Start places it at a checkpoint.
 * Handlers subscribed in OnEnable and removed in OnDisable cancel or carry out aegis changes, lure
 * invocation, charges, spawning and despawning. LateRun counts down a short bounce lock after each
 * aegis change and starts a hit action against every in-game enemy whose body overlaps the
 * player's.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Pankapu.Helper;

namespace Pankapu
{
	public class Player : MovableActor, IMainCharacter, IAegisActor
	{
		/// <summary>
		/// Seconds of invulnerability given after a hit; used by the dizziness, life-loss and
		/// grapple-end handlers.
		/// </summary>
		public float InvulnerabilityAfterHitDuration = 1F;

		//	Properties

		public override EActorType ActorType { get { return EActorType.Player; } }
		public override EActorID ActorID { get { return EActorID.Pankapu; } }

		/// <summary>
		/// Set in Awake and cleared in OnDestroy, so it is null before the player wakes and after
		/// it is destroyed.
		/// </summary>
		public static Player Singleton										{ get; private set; }
		
		public override bool StompEnabled									
		{ 
			get
			{
				// Only the Bravery aegis can stomp, and only while its special air weapon is
				// mid-attack; every other aegis returns false.
				if (CurrentAegis.AegisType == EAegisType.Bravery)
					return CurrentAegis.SpecialAirWeapon.IsAttacking;
				else
					return false;
			}
		}

		/// <summary>
		/// With no current aegis, neither wall zones nor gravity switches affect the player.
		/// </summary>
		public override bool AffectedByWallZone								{ get { return CurrentAegis ? CurrentAegis.AffectedByWallZone : false; } }
		public override bool AffectedByGravitySwitch						{ get { return CurrentAegis ? CurrentAegis.AffectedByGravitySwitch : false; } }
		public override AbstractExternalForceZone.EExternalForceZoneType GetAffectedByExternalForceZones { get { return CurrentAegis.GetAffectedByExternalForceZones; } }

		//	AEGIS

		private AegisChangeAction m_aegisChangeAction;
		public LayerMask CharacterBodyHitMask;
		/// <summary>
		/// Reused result buffer for OverlapAreaNonAlloc in LateRun; at most 10 overlaps per body
		/// collider are reported each frame.
		/// </summary>
		private Collider2D[] m_collisionResults = new Collider2D[10];

		/// <summary>
		/// Index into AegisCollection of CurrentAegis; set together with it in SetCurrentAegis and
		/// used as the start point of the next/previous cycling.
		/// </summary>
		public int CurrentAegisIndex										{ get; protected set; }
		
		public Aegis CurrentAegis											{ get; protected set; }
		
		public Aegis[] AegisCollection;
		public AegisDisplay[] AegisDisplayCollection;
		
		public EAegisType CurrentAegisType											
		{ 
			get 
			{ 
				return CurrentAegis ? CurrentAegis.AegisType : EAegisType.Undefined; 
			} 
		}
		
		/// <summary>
		/// Turned on when an aegis change is applied; while on, LateRun adds frame time to the
		/// timer below and re-allows bouncing after 0.25 seconds.
		/// </summary>
		private bool m_bounceNotAllowedTimerEnabled;
		private float m_bounceNotAllowedTimer;

		/// <summary>
		/// Reference count per aegis type: each forbid-start event adds one and each forbid-end
		/// removes one, so overlapping forbids stack.
		/// </summary>
		private Dictionary<EAegisType, int> m_forbiddenAegises = new Dictionary<EAegisType, int>();

		//	STATS

		public bool IsChangingAegis											{ get { return m_aegisChangeAction.IsRunning; } }

		public ActionPointsFeature ActionPointsFeature						{ get; protected set; }

		/// <summary>
		/// Both the action- and life-point flags are constant true for the player.
		/// </summary>
		public bool HasActionPoints											{ get { return true; } }
		public int CurrentActionPoints										{ get { return ActionPointsFeature.Value; } }
		public int TotalActionPoints										{ get { return ActionPointsFeature.MaxValue; } }

		public LifePointsFeature LifePointsFeature							{ get; protected set; }

		public bool HasLifePoints											{ get { return true; } }
		public int CurrentLifePoints										{ get { return LifePointsFeature.Value; } }
		public int TotalLifePoints											{ get { return LifePointsFeature.MaxValue; } }

		public bool IsCharging												{ get; private set; } 

		/// <summary>
		/// ID returned when a charge starts its horizontal movement override; the charge-end
		/// handler compares it so only that same override is stopped.
		/// </summary>
		private int m_chargeHorizontaMovementID;

		private void addForbiddenAegis(EAegisType aegisType)
		{
			// First forbid creates the entry at 1; later ones increment it.
			if (!m_forbiddenAegises.ContainsKey(aegisType))
				m_forbiddenAegises.Add(aegisType, 1);
			else
				m_forbiddenAegises[aegisType]++;
		}

		private void removeForbiddenAegis(EAegisType aegisType)
		{
			// The count never drops below zero, so an extra end event for a type that is not
			// forbidden changes nothing.
			if (m_forbiddenAegises.ContainsKey(aegisType) && m_forbiddenAegises[aegisType] > 0)
				m_forbiddenAegises[aegisType]--;
		}

		public bool IsAegisForbidden(EAegisType aegisType)
		{
			// Forbidden while the count is above zero: two starts then one end leave the count at
			// 1, still forbidden; a second end makes it 0.
			if (m_forbiddenAegises.ContainsKey(aegisType))
				return m_forbiddenAegises[aegisType] > 0;
			else
				return false;
		}

		/// <summary>
		/// Uses &lt;= 0 because the life minimum is set to int.MinValue in Initialize, so damage
		/// can push the value below zero.
		/// </summary>
		public override bool IsDead															{ get { return LifePointsFeature.Value <= 0; } }

		//	Functions

		protected override void Awake()
		{
			base.Awake();
			// Singleton and the GameManager's main-character reference are set before anything
			// else so other objects can reach the player from their own callbacks.
			Singleton = this;

			GameManager.Singleton.MainCharacter = this;

			//	Initialize aegis
			for (int i = 0; i < AegisCollection.Length; i++)
			{
				Aegis aegis = AegisCollection[i];
				aegis.Initialize();
				// Switching each aegis object on and straight off lets Unity run its components'
				// activation callbacks once; every aegis then stays inactive until SetCurrentAegis
				// picks one.
				aegis.gameObject.SetActive(true);
				
				aegis.gameObject.SetActive(false);
			}
			
			//	Set features
			LifePointsFeature = new LifePointsFeature(this);
			LifePointsFeature.Unit = 25;

			// Both feature objects are created here, so Initialize, the getters and the handlers
			// rely on Awake having run first.
			ActionPointsFeature = new ActionPointsFeature(this);
			
			//	Create actions
			m_aegisChangeAction = new AegisChangeAction();
			// One change action is reused for every aegis change; SelectAegis restarts it and
			// IsChangingAegis reads its running state.
			m_aegisChangeAction.Target = this;
			m_aegisChangeAction.Duration = 0.35F;
			m_aegisChangeAction.ApplyAt = 0.1F;
		}

		protected override void OnDestroy() 
		{
			base.OnDestroy();
			
			// Clears the static references so nothing keeps using this destroyed player.
			Singleton = null;
			
			// GameManager.Singleton may already be gone, so the back-reference is only cleared
			// when it still exists.
			if(GameManager.Singleton)
				GameManager.Singleton.MainCharacter = null;
			
			AegisCollection = null;
			AegisDisplayCollection = null;
			
			m_collisionResults = null;
			
			m_aegisChangeAction = null;
			
			// Features are uninitialized before being dropped; the getters above will fail if used
			// after this point.
			LifePointsFeature.Uninitialize();
			LifePointsFeature = null;
			
			ActionPointsFeature.Uninitialize();
			ActionPointsFeature = null;
		}
		
		protected override void Initialize()
		{
			// Setup only runs while life points are at or below zero, so a player that still has
			// life keeps its current aegis and point values.
			if (LifePointsFeature.Value <= 0)
			{
				// In time-trial mode the saved aegis choice is ignored and enum value 1 is used
				// instead.
				EAegisType selectedAegis = (EAegisType)(GameManager.TimeTrialEnabled ? 1 : (int)GameDataManager.Singleton.CurrentData.SelectedAegis);
				int maxLifePoints = GameDataManager.Singleton.CurrentData.MaxLifePoints;
				int maxActionPoints = GameDataManager.Singleton.CurrentData.MaxActionPoints;
				
				// The aegis is set before the features are filled, so CurrentAegis is already
				// valid when the point values are initialized.
				SetCurrentAegis(selectedAegis);

				// Life is loaded from saved data with no lower bound and the saved maximum as
				// upper bound; action points are bounded between 0 and their saved maximum.
				LifePointsFeature.Initialize(GameDataManager.Singleton.CurrentData.LifePoints, int.MinValue, maxLifePoints);
				ActionPointsFeature.Initialize(GameDataManager.Singleton.CurrentData.ActionPoints, 0, maxActionPoints);
			}
		}

		protected override void Start()
		{
			base.Start();
			Checkpoint spawnCheckpoint = null;
			Checkpoint defaultCheckpoint = null;
			// Picks the spawn checkpoint: the one whose Index equals the GameManager entry point,
			// else the one flagged Default; if several match, the last in the array wins.
			Checkpoint[] checkpoints = FindObjectsOfType<Checkpoint>();

			for (int i = 0; i < checkpoints.Length; i++) 
			{
				if(checkpoints[i].Index == GameManager.Singleton.EntryPoint)
					spawnCheckpoint = checkpoints[i];

				if (checkpoints[i].Default)
					defaultCheckpoint = checkpoints[i];
			}
			
			if(spawnCheckpoint == null)
				spawnCheckpoint = defaultCheckpoint;
			
			// The player is moved to the chosen checkpoint's position before each aegis builds its
			// actions.
			Position = spawnCheckpoint.Position;
			
			// Aegis actions are built in Start, after every object's Awake has run, across all
			// aegises and not just the current one.
			for (int i = 0; i < AegisCollection.Length; i++)
				AegisCollection[i].CreateActionsFromData();
		}

		#region EVENT HANDLING
		
		protected override void OnEnable()
		{
			base.OnEnable();
			
			// AegisChangeStart is subscribed twice, at Validator and Indicator priority; the
			// handler switches on the priority to decide what to do.
			EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeStart,				EventDispatcher.EPriority.Validator, 	OnAegisChangeStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeStart,				EventDispatcher.EPriority.Indicator, 	OnAegisChangeStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeApply,				EventDispatcher.EPriority.Indicator, 	OnAegisChangeApplyEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AegisForbidStart,				EventDispatcher.EPriority.Indicator, 	onAegisForbidStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AegisForbidEnd,				EventDispatcher.EPriority.Indicator, 	onAegisForbidEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AegisUnlock,					EventDispatcher.EPriority.Indicator, 	OnAegisUnlockEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.ActionPointsChange,			EventDispatcher.EPriority.Condition, 	onActionPointsChangeEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.ActionPointsMaxValueChange,	EventDispatcher.EPriority.Condition, 	OnActionPointsMaxValueChangeEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.BraveryCrystalDestructor,		EventDispatcher.EPriority.Indicator,	OnBraveryCrystalDestructorEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessStart,				EventDispatcher.EPriority.Condition,	OnDizzinesssStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.SpawnEnd,						EventDispatcher.EPriority.Condition,	OnSpawnEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.DespawnEnd,					EventDispatcher.EPriority.Condition,	OnDespawnEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.LevelEnd,						EventDispatcher.EPriority.Condition,	OnLevelEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange,				EventDispatcher.EPriority.Condition,	OnLifePointsChangeEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsMaxValueChange,		EventDispatcher.EPriority.Condition,	OnLifePointsMaxValueChangeEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.MaxComboChange,				EventDispatcher.EPriority.Indicator,	OnMaxComboChangeEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponGrappleActorEnd,			EventDispatcher.EPriority.Condition,	OnWeaponGrappleActorEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponUnlock,					EventDispatcher.EPriority.Indicator,	OnWeaponUnlockEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.ChargeStart,					EventDispatcher.EPriority.Indicator,	onChargeStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.ChargeEnd,						EventDispatcher.EPriority.Indicator,	onChargEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.LureInvokeStart,				EventDispatcher.EPriority.Validator,		onLureInvokeStartEventHandler);
        }
		
		protected override void OnDisable()
		{
			base.OnDisable();
			
			// Each removal mirrors an addition in OnEnable with the same event, priority and
			// handler, so any new subscription needs a matching line here.
			EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeStart,				EventDispatcher.EPriority.Validator, 	OnAegisChangeStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeStart,				EventDispatcher.EPriority.Indicator, 	OnAegisChangeStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeApply,				EventDispatcher.EPriority.Indicator, 	OnAegisChangeApplyEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AegisForbidStart,				EventDispatcher.EPriority.Indicator, 	onAegisForbidStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AegisForbidEnd,					EventDispatcher.EPriority.Indicator,	onAegisForbidEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AegisUnlock,					EventDispatcher.EPriority.Indicator, 	OnAegisUnlockEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.ActionPointsChange,				EventDispatcher.EPriority.Condition, 	onActionPointsChangeEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.ActionPointsMaxValueChange,		EventDispatcher.EPriority.Condition, 	OnActionPointsMaxValueChangeEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.BraveryCrystalDestructor,		EventDispatcher.EPriority.Indicator,	OnBraveryCrystalDestructorEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessStart,					EventDispatcher.EPriority.Condition,	OnDizzinesssStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnEnd,						EventDispatcher.EPriority.Condition,	OnSpawnEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnEnd,						EventDispatcher.EPriority.Condition,	OnDespawnEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.LevelEnd,						EventDispatcher.EPriority.Condition,	OnLevelEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange,				EventDispatcher.EPriority.Condition,	OnLifePointsChangeEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsMaxValueChange,		EventDispatcher.EPriority.Condition,	OnLifePointsMaxValueChangeEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.MaxComboChange,					EventDispatcher.EPriority.Indicator,	OnMaxComboChangeEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponGrappleActorEnd,			EventDispatcher.EPriority.Condition,	OnWeaponGrappleActorEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponUnlock,					EventDispatcher.EPriority.Indicator,	OnWeaponUnlockEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.ChargeStart,					EventDispatcher.EPriority.Indicator,	onChargeStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.ChargeEnd,						EventDispatcher.EPriority.Indicator,	onChargEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.LureInvokeStart,				EventDispatcher.EPriority.Validator,		onLureInvokeStartEventHandler);
        }
		
		#endregion
		
		//	Physics

		/// <summary>
		/// Runs every late update.
		/// </summary>
		public override bool HasLateRun 														{ get { return true; } }

		public override void LateRun()
		{
			// The base late update runs first, then the bounce lock countdown, then the
			// body-contact checks.
			base.LateRun();
			
			if (m_bounceNotAllowedTimerEnabled)
			{
				m_bounceNotAllowedTimer += Time.deltaTime;
				// Example: with frames of 0.1 seconds the timer reaches 0.3 on the third frame,
				// exceeding 0.25, so bouncing is re-allowed and the timer is turned off.
				if (m_bounceNotAllowedTimer > 0.25F)
				{
					GravityActorMovementBehaviour gravityMovementBehaviour = Behaviour as GravityActorMovementBehaviour;
					if (gravityMovementBehaviour)
						gravityMovementBehaviour.BounceAllowed = true;
					
					m_bounceNotAllowedTimerEnabled = false;
				}
			}

			// Contact damage is only checked while the player is in game.
			if (IsInGame)
			{
				for (int bodyColliderIndex = 0; bodyColliderIndex < BodyHitColliders.Length; bodyColliderIndex++)
				{
					ActorCollider quasiBodyCollider = BodyHitColliders[bodyColliderIndex];
		            // Each body-hit collider is tested as an axis-aligned area from its bounds'
		            // min to max, filtered by CharacterBodyHitMask.
		            int resultCount = Physics2D.OverlapAreaNonAlloc(quasiBodyCollider.Bounds.min, quasiBodyCollider.Bounds.max, m_collisionResults, CharacterBodyHitMask.value);
					
					for (int resultIndex = 0; resultIndex < resultCount; resultIndex++)
					{
						Collider2D collisionCollider = m_collisionResults[resultIndex];
						// The player's own colliders also match the area test and are skipped
						// here.
						if (collisionCollider.gameObject != gameObject)
						{
							ActorCollider actorCollider;

							// Only colliders that map to a BodyHit actor collider count; other
							// colliders in the mask are ignored.
							if (ColliderUtils.TryGetActorCollider(collisionCollider, ActorCollider.EType.BodyHit, out actorCollider))
							{
								if (actorCollider.Actor.ActorType == EActorType.Enemy)
								{
									// Enemies that are not in game, such as ones still spawning or
									// despawning, cause no hit.
									if(actorCollider.Actor.IsInGame)
									{
										// A pooled hit action is started with the player as first
										// actor and the enemy as second.
										ActorHitAction actorHitAction = ActionPool<ActorHitAction>.GetAction();
										actorHitAction.Actors.Add(this);
										actorHitAction.Actors.Add(actorCollider.Actor);
										actorHitAction.Start();
									}
								}
							}
						}
					}
				}
			}
		}
		
		//	COMBAT
		
		public void BaseAttack()
		{
			// A ground attack needs the player to be grounded and not jumping; otherwise the air
			// attack is used.
			if (IsGrounded && !IsJumping)
				CurrentAegis.BaseAttack();
			else
				CurrentAegis.BaseAirAttack();
		}

		public void EndBaseAttack()
		{
			CurrentAegis.EndBaseAttack();
		}

		public void EndBaseAttackById(int ID)
		{
			CurrentAegis.EndBaseAttackById(ID);
		}

		public void EndBaseAirAttack()
		{
			CurrentAegis.EndBaseAirAttack();
		}

		public void EndBaseAirAttackById(int ID)
		{
			CurrentAegis.EndBaseAirAttackById(ID);
		}

		public void SpecialAttack()
		{
			// Unlike BaseAttack, only IsGrounded is checked here, so a grounded jump still uses
			// the ground special attack.
			if (IsGrounded)
				CurrentAegis.SpecialAttack();
			else
				CurrentAegis.SpecialAirAttack();
		}

		public void StartSpecialAttackPreparation(float timeElapsed)
		{
			CurrentAegis.StartSpecialAttackPreparation(timeElapsed);
		}

		public void EndSpecialAttackPreparation()
		{
			CurrentAegis.EndSpecialAttackPreparation();
		}

		public void EndSpecialAttack()
		{
			// Ending the special attack ends the charged special attack of the current aegis.
			CurrentAegis.EndChargedSpecialAttack();
		}

		public void EndSpecialAttackByID(int ID)
		{
			CurrentAegis.EndChargedSpecialAttackById(ID);
		}


		//	EVENTS
		
		void onActionPointsChangeEventHandler(PankapuEventArgs args)
		{
			// Only negative changes to this player's action points are counted as mana used: a
			// modifier of -3 adds 3, and -2.6 rounds to -3 and also adds 3.
			ActionPointsChangeEvent aPointsChangeEvent = args.Event as ActionPointsChangeEvent;
			
			if (Equals(aPointsChangeEvent.Target) && aPointsChangeEvent.Modifier < 0)
				GameDataManager.Singleton.IncrementManaPointsUsed(-Mathf.RoundToInt(aPointsChangeEvent.Modifier));
		}
		
		void OnActionPointsMaxValueChangeEventHandler(PankapuEventArgs args)
		{
			ActionPointsMaxValueChangeEvent aPointsMaxValueChangeEvent = args.Event as ActionPointsMaxValueChangeEvent;
			
			// A new maximum refills action points: a Set operation writes the value to the current
			// maximum.
			if (aPointsMaxValueChangeEvent.Target == this)
			{
				FeatureChangeAction featureChangeAction = ActionPool<FeatureChangeAction>.GetAction();
				featureChangeAction.Target = this;
				featureChangeAction.FeatureType = EFeatureType.ActionPoints;
				featureChangeAction.BaseModifier = ActionPointsFeature.MaxValue;
				featureChangeAction.Operation = EOperationType.Set;
				featureChangeAction.Reason = EFeatureChangeReason.Nagito;
				featureChangeAction.Start();
			}
		}
		
		void OnDizzinesssStartEventHandler(PankapuEventArgs args)
		{
			DizzinnessStartEvent dizzinessStartEvent = args.Event as DizzinnessStartEvent;
			
			// Only this player's dizziness matters; the switch acts only at Condition priority,
			// which is the one subscribed in OnEnable.
			if (dizzinessStartEvent.Actor == this) 
			{
				switch(args.Priority)
				{
				case EventDispatcher.EPriority.Condition:
				
					// Dizziness gives the same timed invulnerability as a hit.
					DizzinessInvulnerabilityAction dizzinessInvulnerabilityAction = ActionPool<DizzinessInvulnerabilityAction>.GetAction();
					dizzinessInvulnerabilityAction.Target = this;
					dizzinessInvulnerabilityAction.Duration = InvulnerabilityAfterHitDuration;
					dizzinessInvulnerabilityAction.Reason = EInvulnerabilityReason.Hit;
					dizzinessInvulnerabilityAction.Start();
					
					break;
				}
			}
			
		}
		
		void OnSpawnEndEventHandler(PankapuEventArgs args)
		{
			SpawnEndEvent spawnEndEvent = args.Event as SpawnEndEvent;

			// When this player finishes spawning, its PlayerController component is enabled
			// through a game element enable action.
			if (spawnEndEvent.Target == this) 
			{
				GameElementEnableAction gameElementEnableAction = new GameElementEnableAction(this.GetComponent<PlayerController>());
				gameElementEnableAction.Start();
			}
		}

		private void onChargeStartEventHandler(PankapuEventArgs args)
		{
			ChargeStartEvent chargeStartEvent = args.Event as ChargeStartEvent;
			if (chargeStartEvent.Target == this) 
			{
				// A charge raises the blocking count and turns off push-back on block; the
				// charge-end handler reverses both.
				m_isBlockingCount++;
				PushBackOnBlock = false;
				IsCharging = true;
				GravityActorMovementBehaviour gravityMovementBehaviour = Behaviour as GravityActorMovementBehaviour;
				if (gravityMovementBehaviour)
					m_chargeHorizontaMovementID = gravityMovementBehaviour.StartOverrideHorizontalMovement(LookingToTheRight ? chargeStartEvent.Speed * chargeStartEvent.Duration : -chargeStartEvent.Speed * chargeStartEvent.Duration, chargeStartEvent.Duration, false, Pankapu.Helper.Math.EEasingType.Linear);
			}
		}

		private void onChargEndEventHandler(PankapuEventArgs args)
		{
			ChargeEndEvent chargeEndEvent = args.Event as ChargeEndEvent;
			if (chargeEndEvent.Target == this) 
			{
				m_isBlockingCount--;
				PushBackOnBlock = true;
				IsCharging = false;
				GravityActorMovementBehaviour gravityMovementBehaviour = Behaviour as GravityActorMovementBehaviour;
				// The override is only stopped if the behaviour still runs the charge's movement
				// ID, so a newer override started since the charge is not cut off.
				if (gravityMovementBehaviour && gravityMovementBehaviour.HorizontalMovementID == m_chargeHorizontaMovementID)
					gravityMovementBehaviour.StopOverrideHorizontalMovement();
			}
		}

		void OnDespawnEndEventHandler(PankapuEventArgs args)
		{
			DespawnEndEvent despawnEndEvent = args.Event as DespawnEndEvent;
			
			// For this player, despawn end is handled at Condition priority only; despawns of
			// other actors fall through to the enemy-defeated branch.
			if (despawnEndEvent.Target == this) 
			{
				if (args.Priority != EventDispatcher.EPriority.Condition)
					return;
				
				// A dead player ending its despawn ends the level with the Death reason.
				if(IsDead)
				{
					LevelEndAction levelEndAction = ActionPool<LevelEndAction>.GetAction();
					levelEndAction.EndReason = ELevelEndReason.Death;
					levelEndAction.Start();
				} 
				else if(despawnEndEvent.DespawnID == "TeleportToLure")
				{
					// If the lure sits on a circle, gravity is switched to the circle behaviour
					// centered on that collider before respawning.
					if (m_teleportToLure.TeleportCircleTransform && m_teleportToLure.TeleportCircleCollider)
					{
						GravityActorMovementBehaviour gravityMovementBehaviour = Behaviour as GravityActorMovementBehaviour;
						gravityMovementBehaviour.GravityBehaviourSelector.SelectBehaviour(AbstractGravityBehaviour.EGravityBehaviourType.Circle);
						CircleGravityBehaviour circleGravityBehaviour = gravityMovementBehaviour.GravityBehaviourSelector.SelectedBehaviour as CircleGravityBehaviour;
						circleGravityBehaviour.CircleCollider = m_teleportToLure.TeleportCircleCollider;
						circleGravityBehaviour.CircleColliderTransform = m_teleportToLure.TeleportCircleTransform;
					}

					SpawnAction spawnAction = ActionPool<SpawnAction>.GetAction();
					spawnAction.Target = this;
					
					if (m_teleportToLure.TeleportGround)
					{
						// Spawns on the lure's ground point, converted from its local position,
						// moved 0.1 units against gravity: with gravity (0,-1) the point rises by
						// 0.1.
						spawnAction.Position = m_teleportToLure.TeleportGround.transform.TransformPoint(m_teleportToLure.GroundLocalPosition) - (Vector3)GravityDirection * 0.1F;
						spawnAction.WarpToGround = true;
					}
					else
					{
						spawnAction.Position = m_teleportToLure.TeleportPosition;
						spawnAction.WarpToGround = false;
					}

					// The respawn is instant and keeps the camera where it is.
					spawnAction.InstantSpawn = true;
					spawnAction.ResetCameraPosition = false;
					spawnAction.Start();
				}
			}
			else if(despawnEndEvent.Target.IsDead && Equals(despawnEndEvent.Target.IsDeadSource))
			{
				GameDataManager.Singleton.IncrementEnemyDefeated();
			}
		}
		
		void OnLevelEndEventHandler(PankapuEventArgs args)
		{
			LevelEndEvent levelEndEvent = args.Event as LevelEndEvent;
			
			// Only Condition priority is handled, and a level end with an Undefined reason starts
			// no despawn.
			if (args.Priority != EventDispatcher.EPriority.Condition)
				return;
			
			if (levelEndEvent.EndReason != ELevelEndReason.Undefined) 
			{
				switch(levelEndEvent.DespawnType)
				{
					// Undefined and InteractiveDoor both despawn in place; the other types map to
					// despawn IDs of the same name.
					case EndPoint.EDespawnType.Undefined :
					case EndPoint.EDespawnType.InteractiveDoor :
						StartDespawn("Immobile");
						break;
						
					case EndPoint.EDespawnType.ToLeft :
						StartDespawn("ToLeft");
						break;
						
					case EndPoint.EDespawnType.ToRight :
						StartDespawn("ToRight");
						break;
						
					case EndPoint.EDespawnType.Teleport :
						StartDespawn("Teleport");
						break;

					case EndPoint.EDespawnType.ItopiaTeleport :
						StartDespawn("ItopiaTeleport");
						break;
				}
			}
		}

		void OnLifePointsChangeEventHandler(PankapuEventArgs args)
		{
			LifePointsChangeEvent lifePointsChangeEvent = args.Event as LifePointsChangeEvent;
			
			// Invulnerability is only started while the player is alive and the change was not
			// already blocked by invulnerability.
			if(lifePointsChangeEvent.Target.Equals(this) && !IsDead && !lifePointsChangeEvent.InvulnerabilityApplied)
			{
				switch(lifePointsChangeEvent.Reason)
				{
					// Only these three reasons give hit invulnerability; other reasons, such as
					// the refills below, start nothing.
					case EFeatureChangeReason.ActorHit :
					case EFeatureChangeReason.AttackHit :
					case EFeatureChangeReason.LethalZone :
						LifePointsLossInvulnerabilityAction lifePointsLossInvulnerabilityAction = ActionPool<LifePointsLossInvulnerabilityAction>.GetAction();
						lifePointsLossInvulnerabilityAction.Target = this;
						lifePointsLossInvulnerabilityAction.Duration = InvulnerabilityAfterHitDuration;
						lifePointsLossInvulnerabilityAction.Reason = EInvulnerabilityReason.Hit;
						lifePointsLossInvulnerabilityAction.Start();
						break;
				}
			}
		}
		
		void OnLifePointsMaxValueChangeEventHandler(PankapuEventArgs args)
		{
			LifePointsMaxValueChangeEvent lPointsMaxValueChangeEvent = args.Event as LifePointsMaxValueChangeEvent;
			
			// A new life maximum refills life: the value is Set to the current maximum, tagged
			// with the Lutanite reason.
			if (lPointsMaxValueChangeEvent.Target == this)
			{
				FeatureChangeAction featureChangeAction = ActionPool<FeatureChangeAction>.GetAction();
				featureChangeAction.Target = this;
				featureChangeAction.FeatureType = EFeatureType.LifePoints;
				featureChangeAction.BaseModifier = LifePointsFeature.MaxValue;
				featureChangeAction.Operation = EOperationType.Set;
				featureChangeAction.Reason = EFeatureChangeReason.Lutanite;
				featureChangeAction.Start();
			}
		}

		void OnBraveryCrystalDestructorEventHandler(PankapuEventArgs args)
		{
			// Flags the Bravery aegis for any event of this type; the event's contents are not
			// read.
			Aegis braveryAegis = GetAegisByType(EAegisType.Bravery);
			
			braveryAegis.BraveryCrystalDestructor = true;
		}
		
		void OnMaxComboChangeEventHandler(PankapuEventArgs args)
		{
			MaxComboChangeEvent maxComboChangeEvent = args.Event as MaxComboChangeEvent;
			
			// The combo change is forwarded to the aegis named in the event, which handles it
			// itself.
			Aegis aegis = GetAegisByType(maxComboChangeEvent.Aegis);
			aegis.OnMaxComboChangeEventHandler(args, maxComboChangeEvent);
		}
		
		void OnWeaponGrappleActorEndEventHandler(PankapuEventArgs args)
		{
			WeaponGrappleActorEndEvent weaponGrappleActorEndEvent = args.Event as WeaponGrappleActorEndEvent;
			
			// Being released from a grapple gives this player the same invulnerability as a hit.
			if(weaponGrappleActorEndEvent.Target == this)
			{
				LifePointsLossInvulnerabilityAction lifePointsLossInvulnerabilityAction = ActionPool<LifePointsLossInvulnerabilityAction>.GetAction();
				lifePointsLossInvulnerabilityAction.Target = this;
				lifePointsLossInvulnerabilityAction.Duration = InvulnerabilityAfterHitDuration;
				lifePointsLossInvulnerabilityAction.Reason = EInvulnerabilityReason.Hit;
				lifePointsLossInvulnerabilityAction.Start();
			}
		}

		void OnWeaponUnlockEventHandler(PankapuEventArgs args)
		{
			WeaponUnlockEvent weaponUnlockEvent = args.Event as WeaponUnlockEvent;
			
			// The weapon is unlocked on the aegis named in the event.
			Aegis aegis = GetAegisByType(weaponUnlockEvent.Aegis);
			aegis.UnlockWeapon(weaponUnlockEvent.WeaponID);
		}

		//	Aegis

		public void SelectPreviousAegis(bool forced = false)
		{
			// Steps backwards from the current index, wrapping from 0 to the last slot, until
			// SelectAegis accepts one.
			int index = CurrentAegisIndex;
			int executionCount = 0;
			int maxIndex = AegisCollection.Length - 1;
			do
			{
				if(index > 0)
					index--;
				else
				{
					index = maxIndex;
				}
				// At most Length - 1 other slots are tried, so the current aegis is never retried;
				// with 4 aegises at index 1 the order is 0, 3, 2.
				executionCount++;
			}
			while(!SelectAegis(AegisCollection[index].AegisType, forced) && executionCount < maxIndex);
		}
		
		public void SelectNextAegis(bool forced = false)
		{
			// Steps forward from the current index, wrapping from the last slot to 0; with 4
			// aegises at index 1 the order is 2, 3, 0, then it gives up.
			int index = CurrentAegisIndex;
			int executionCount = 0;
			int maxIndex = AegisCollection.Length - 1;
			do
			{
				if(index < maxIndex)
					index++;
				else
				{
					index = 0;
				}
				executionCount++;
			}
			while(!SelectAegis(AegisCollection[index].AegisType, forced) && executionCount < maxIndex);
		}

		public bool SelectAegis(EAegisType aegisType, bool forced = false)
		{
			// A change already in progress blocks a new one unless forced, in which case the
			// running change is stopped first.
			bool aegisCanBeChanged = !m_aegisChangeAction.IsRunning;
			
			if(!aegisCanBeChanged && forced)
			{
				m_aegisChangeAction.Stop();
				aegisCanBeChanged = true;
			}
			
			if(aegisCanBeChanged)
			{
				m_aegisChangeAction.IsForced = forced;
				// The previous type is read from CurrentAegis, so an aegis must already be set, as
				// Initialize does.
				m_aegisChangeAction.PreviousAegisType = CurrentAegis.AegisType;
				m_aegisChangeAction.AegisType = aegisType;
				m_aegisChangeAction.Start();
				
				// The result is whether the action is still running after Start, so a change that
				// does not keep running counts as refused and the cycling loops move on.
				return m_aegisChangeAction.IsRunning;
			}

			return false;
		}

		public void EndAegisChange()
		{
			m_aegisChangeAction.Stop();
		}

		/// <summary>
		/// Returns the first aegis of the given type, or null when the collection has none.
		/// </summary>
		public Aegis GetAegisByType(EAegisType type)
		{
			foreach (var item in AegisCollection)
			{
				if(item.AegisType == type)
					return item;
			}
			
			return null;
		}
		
		void OnAegisChangeStartEventHandler(PankapuEventArgs args)
		{
			AegisChangeStartEvent aegisChangeStartEvent = args.Event as AegisChangeStartEvent;
			
			if (aegisChangeStartEvent.Target == this)
			{
				switch(args.Priority)
				{
					// Any failed check sets IsCancelled and none clears it: undefined or
					// already-current type, dizziness without force, player not in game, locked
					// aegis, or a type not allowed in the current time trial.
					case EventDispatcher.EPriority.Validator :
					
						if(aegisChangeStartEvent.AegisType == EAegisType.Undefined || aegisChangeStartEvent.AegisType == CurrentAegis.AegisType)
							aegisChangeStartEvent.IsCancelled = true;
							
						if(IsDizzy && !aegisChangeStartEvent.IsForced)
							aegisChangeStartEvent.IsCancelled = true;

						if(!IsInGame)
							aegisChangeStartEvent.IsCancelled = true;

						Aegis aegis = GetAegisByType(aegisChangeStartEvent.AegisType);
						if(!aegis.IsUnlocked)
							aegisChangeStartEvent.IsCancelled = true;

						if(GameManager.TimeTrialEnabled && Array.IndexOf(GameManager.TimeTrialInfo.AllowedAegis, aegisChangeStartEvent.AegisType) == -1)
							aegisChangeStartEvent.IsCancelled = true;

						break;
						
					// Indicator priority is subscribed but takes no action here.
					case EventDispatcher.EPriority.Indicator :
						break;
				}
			}
		}
		
		void OnAegisChangeApplyEventHandler(PankapuEventArgs args)
		{
			AegisChangeApplyEvent aegisChangeApplyEvent = args.Event as AegisChangeApplyEvent;
			
			if (aegisChangeApplyEvent.Target == this)
			{
				// The swap happens on the apply event, not on the start event; bouncing is then
				// blocked until LateRun's 0.25 second timer re-allows it.
				SetCurrentAegis(aegisChangeApplyEvent.AegisType);
				
				GravityActorMovementBehaviour gravityMovementBehaviour = Behaviour as GravityActorMovementBehaviour;
				
				if(gravityMovementBehaviour)
				{
					gravityMovementBehaviour.BounceAllowed = false;
					m_bounceNotAllowedTimerEnabled = true;
					m_bounceNotAllowedTimer = 0;
				}
			}
		}
		
		private void onAegisForbidStartEventHandler(PankapuEventArgs args)
		{
			AegisForbidStartEvent afForbidStartEvent = args.Event as AegisForbidStartEvent;

			// Each aegis listed in the event gets one more forbid on this player.
			if (Equals(afForbidStartEvent.Target))
			{
				for(int i = 0; i < afForbidStartEvent.Aegises.Count; i++)
				{
					addForbiddenAegis(afForbidStartEvent.Aegises[i]);
				}
			}
		}

		private void onAegisForbidEndEventHandler(PankapuEventArgs args)
		{
			AegisForbidEndEvent afForbidEndEvent = args.Event as AegisForbidEndEvent;
			
			if (Equals(afForbidEndEvent.Target))
			{
				// Each aegis listed in the event has one forbid removed, never going below zero.
				for(int i = 0; i < afForbidEndEvent.Aegises.Count; i++)
				{
					removeForbiddenAegis(afForbidEndEvent.Aegises[i]);
				}
			}
		}

		void OnAegisUnlockEventHandler(PankapuEventArgs args)
		{
			AegisUnlockEvent aegisUnlockEvent = args.Event as AegisUnlockEvent;
			
			switch(args.Priority)
			{
				// Each unlock event lowers the named aegis's lock count by one at Indicator
				// priority.
				case EventDispatcher.EPriority.Indicator :
					GetAegisByType(aegisUnlockEvent.Aegis).LockCount--;

					break;
			}
		}
		
		void SetCurrentAegis(EAegisType type)
		{
			// Finds the first aegis of the given type; if none matches, CurrentAegis and its index
			// stay as they were.
			for (int i = 0; i < AegisCollection.Length; i++)
			{
				var item = AegisCollection[i];
				if (item.AegisType == type)
				{
					CurrentAegis = item;
					CurrentAegisIndex = i;
					break;
				}
			}
			// Only the selected aegis is active (Awake leaves them all hidden until selected).
			for (int i = 0; i < AegisCollection.Length; i++)
				AegisCollection[i].gameObject.SetActive(AegisCollection[i] == CurrentAegis);
		}

		//	Invoke Lure
		LureInvokeAction m_lureInvokeAction;
		/// <summary>
		/// Lure recorded by TeleportToLure and read by the despawn-end handler to place the
		/// respawn.
		/// </summary>
		FaithLure m_teleportToLure;

		public void StartInvokeLure()
		{
			// The pooled action is kept so EndInvokeLure can stop this invocation later.
			m_lureInvokeAction = ActionPool<LureInvokeAction>.GetAction();
			m_lureInvokeAction.Target = this;
			m_lureInvokeAction.Start();
		}

		public void EndInvokeLure()
		{
			// Returns at once when no invocation is in progress, so ending twice does nothing.
			if(m_lureInvokeAction == null)
				return;

			m_lureInvokeAction.Stop();
			m_lureInvokeAction = null;
		}

		public void TeleportToLure()
		{
			// Teleporting needs the invoked lure to be in game; the player then despawns with the
			// TeleportToLure ID and the lure despawns with Teleport.
			if(FaithLure.Invoked.IsInGame)
			{
				StartDespawn("TeleportToLure");

				m_teleportToLure = FaithLure.Invoked;
				FaithLure.Invoked.StartDespawn("Teleport");
			}
		}

		private void onLureInvokeStartEventHandler(PankapuEventArgs args)
		{
			LureInvokeStartEvent lureInvokeStartEvent = args.Event as LureInvokeStartEvent;
			
			if(lureInvokeStartEvent.Actor == this)
			{
				// Invoking a lure is cancelled when dizzy, out of game, airborne or jumping, or
				// while an earlier lure is still spawning.
				if(IsDizzy)
					lureInvokeStartEvent.IsCancelled = true;
				
				if(!IsInGame)
					lureInvokeStartEvent.IsCancelled = true;

				if(!IsGrounded || IsJumping)
					lureInvokeStartEvent.IsCancelled = true;

				if(FaithLure.Invoked != null && FaithLure.Invoked.IsSpawning)
					lureInvokeStartEvent.IsCancelled = true;
			}
		}

		protected override void onCutsceneStart()
		{
			base.onCutsceneStart();
			// A cutscene start stops any lure invocation in progress.
			EndInvokeLure();
		}
	}
}
