/*
 * Base behaviour for every in-game actor: it owns its body and weapon hit colliders, delegates
 * ground tracking to a GroundHelper, keeps a time-scale value and an airborne timer, and reacts to
 * game events that concern it. OnEnable subscribes handlers to the EventDispatcher, often one
 * handler at several priorities; each handler first checks that the event is about this actor and
 * then switches on the priority. Validator cases cancel events, Modifier and ModifierFactor cases
 * adjust them, Indicator cases update flags and counters, and Condition cases start follow-up
 * actions. Awake must run first to create the helpers. A spawn goes from SpawnStart (initialise,
 * call Initialize) to SpawnEnd (IsInGame on); a despawn goes from DespawnStart (IsInGame off) to
 * DespawnEnd (tear-down). Blocking, dizziness and states are reference counts, so a flag stays set
 * while any overlapping source is still active.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Pankapu
{
	#region Actor
	/// <summary>
	/// Abstract actor that subclasses complete with Initialize, ActorType, ActorID and IsDead, plus
	/// the optional virtual hooks called from the event handlers below.
	/// </summary>
	public abstract class Actor : OrientableGameElement, IActor, IGroundedGameElement, ITimeScaledGameElement
	{
		#region Colliders
		[Header("Colliders")]
		public PositionCollider PositionCollider;
		public ActorCollider[] BodyHitColliders;
		public ActorCollider[] WeaponHitColliders;
		public Transform ArdourBowTargeting;

		/// <summary>
		/// Cached flag so the getter does not have to query every collider's GameObject; it stays
		/// in step only because the setter below is the one place it is written.
		/// </summary>
		private bool m_bodyHitColliderActive = true;
		public bool BodyHitCollidersActive
		{
			get
			{
				return m_bodyHitColliderActive;
			}
			set
			{
				this.m_bodyHitColliderActive = value;
				
				// Activates or deactivates each body collider's GameObject, so a deactivated actor
				// stops taking body hits at the physics level as well as in
				// IsTouchingBodyHitCollider.
				for (int i = 0; i < this.BodyHitColliders.Length; i++)
				{
					this.BodyHitColliders[i].gameObject.SetActive(value);
				}
			}
		}
		/// <summary>
		/// Returns false while the body colliders are flagged inactive, even if the geometry
		/// overlaps; otherwise it stops at the first body collider that the given collider touches.
		/// </summary>
		public bool IsTouchingBodyHitCollider(Collider2D collider)
		{
			if (this.BodyHitCollidersActive)
			{
				for (int i = 0; i < this.BodyHitColliders.Length; i++)
				{
					if (collider.IsTouching(this.BodyHitColliders[i].CurrentCollider))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Always the first weapon collider, so the array must hold at least one element or this
		/// getter throws IndexOutOfRangeException.
		/// </summary>
		public ActorCollider MainWeaponHitCollider
		{
			get
			{
				return this.WeaponHitColliders[0];
			}
		}

		/// <summary>
		/// Same pattern as the body flag: the cached value mirrors the last value written to the
		/// setter, which toggles every weapon collider's GameObject.
		/// </summary>
		private bool m_weaponHitColliderActive = true;
		public bool WeaponHitCollidersActive
		{
			get
			{
				return m_weaponHitColliderActive;
			}
			set
			{
				this.m_weaponHitColliderActive = value;
				
				for (int i = 0; i < this.WeaponHitColliders.Length; i++)
				{
					this.WeaponHitColliders[i].gameObject.SetActive(value);
				}
			}
		}
		/// <summary>
		/// Like IsTouchingBodyHitCollider, an inactive weapon set reports no contact, whatever the
		/// colliders overlap.
		/// </summary>
		public bool IsTouchingWeaponHitCollider(Collider2D collider)
		{
			if (this.WeaponHitCollidersActive)
			{
				for (int i = 0; i < this.WeaponHitColliders.Length; i++)
				{
					if (collider.IsTouching(this.WeaponHitColliders[i].CurrentCollider))
					{
						return true;
					}
				}
			}
			return false;
		}

		#endregion

		#region Ground
		/// <summary>
		/// Grounded state is derived rather than stored: it is true exactly when the GroundHelper
		/// reports a ground object.
		/// </summary>
		public bool IsGrounded
		{
			get
			{
				return this.Ground != null;
			}
		}

		public GameObject Ground
		{
			get
			{
				return this.GroundHelper.Ground;
			}
		}

		/// <summary>
		/// Exposes the inspector flag AffectedByIntangibleGround under the name the
		/// grounded-element interface uses.
		/// </summary>
		public bool IntangibleGroundAllowed
		{
			get
			{
				return this.AffectedByIntangibleGround;
			}
		}
		public bool IntangibleGround
		{
			get
			{
				return this.GroundHelper.IntangibleGround;
			}
		}
		public bool FakeGround
		{
			get
			{
				return this.GroundHelper.FakeGround;
			}
		}
		public bool FakeGroundIsLethal
		{
			get
			{
				return this.GroundHelper.FakeGroundIsLethal;
			}
		}
		public GroundType.EID GroundType
		{
			get
			{
				return this.GroundHelper.GroundType;
			}
		}

		public Collider2D GroundCollider
		{
			get
			{
				return this.GroundHelper.GroundCollider;
			}
		}
		public float GroundSlope
		{
			get
			{
				return this.GroundHelper.GroundSlope;
			}
			set
			{
				this.GroundHelper.GroundSlope = value;
			}
		}
		public Vector2 GroundSlopeGravityDirection
		{
			get
			{
				return this.GroundHelper.GroundSlopeGravityDirection;
			}
			set
			{
				this.GroundHelper.GroundSlopeGravityDirection = value;
			}
		}
		[Header("IntangibleGround")]
		public bool AffectedByIntangibleGround = true;

		/// <summary>
		/// Created in Awake and set to null in OnDestroy; every ground accessor except ClearGround
		/// dereferences it without a check, so they may only be used between those two calls.
		/// </summary>
		public GroundHelper GroundHelper
		{
			get;
			private set;
		}
		
		public Bounds PositionColliderBounds
		{
			get
			{
				return this.PositionCollider.Bounds;
			}
		}
		
		/// <summary>
		/// The null guard lets ClearGround run safely after OnDestroy has released the helper.
		/// </summary>
		public void ClearGround()
		{
			if(this.GroundHelper == null)
			{
				return;
			}
			// The airborne timer is reset only on a grounded-to-airborne transition, so clearing
			// an already missing ground does not restart the count. For example, the actor leaves
			// the ground and the timer goes to 0; Run then adds deltaTime each frame until a
			// ground is set again.
			bool wasGrounded = this.IsGrounded;
			this.GroundHelper.ClearGround();
			if(wasGrounded)
			{
				this.m_timeWithoutGround = 0;
			}
		}
		
		/// <summary>
		/// Does not touch m_timeWithoutGround, so after landing the timer keeps the duration of the
		/// last fall until the next ClearGround.
		/// </summary>
		public void SetGround(GameObject ground, Collider2D groundCollider, float groundSlope, Vector2 groundSlopeGravityDirection, bool fromAnotherGround = false)
		{
			this.GroundHelper.SetGround(ground, groundCollider, groundSlope, groundSlopeGravityDirection, fromAnotherGround);
		}
		#endregion

		#region Gravity
		/// <summary>
		/// False here; only subclasses that override it react to gravity switches.
		/// </summary>
		public virtual bool AffectedByGravitySwitch
		{
			get
			{
				return false;
			}
		}
		private Vector2 m_gravityDirection = Vector2.down;
		public virtual Vector2 GravityDirection
		{
			get
			{
				return m_gravityDirection;
			}
			set
			{
				m_gravityDirection = value;
			}
		}

		public bool InteractWithPlatforms
		{
			get;
			set;
		}
		
		/// <summary>
		/// The base actor contributes no vertical movement; movers override it.
		/// </summary>
		public virtual Vector2 ComputeWorldVerticalDeltaMovement(bool fromMovingGround)
		{
			return Vector2.zero;
		}
		
		public virtual void CheckMovingGround(Collider2D movingGroundCollider, Vector2 movingGroundMovement)
		{
			
		}
		
		/// <summary>
		/// Actors that are spawning or despawning (IsInGame false) are not carried by moving
		/// ground.
		/// </summary>
		public virtual void MoveWithGround(Vector3 movingGroundMovement)
		{
			if(IsInGame)
			{
				this.Position += movingGroundMovement;
			}
		}
		
		/// <summary>
		/// The base version ignores which ground and collider pushed it and applies the full
		/// displacement, again only while IsInGame.
		/// </summary>
		public virtual void PushedByGround(MovingGround ground, Collider2D groundCollider, Vector3 groundMovement)
		{
			if(IsInGame)
			{
				this.Position += groundMovement;
			}
		}
		#endregion

		#region Time Scale
		/// <summary>
		/// Seconds spent without ground, accumulated in Run and reset in ClearGround; protected so
		/// subclasses can reset or read it directly.
		/// </summary>
		protected float m_timeWithoutGround;
		
		/// <summary>
		/// Created in Awake, initialised and subscribed at the SpawnStart Indicator, and
		/// unsubscribed and uninitialised at DespawnEnd.
		/// </summary>
		private TimeScaleValue m_timeScaleObject;
		
		public float TimeWithoutGround
		{
			get
			{
				return m_timeWithoutGround;
			}
		}
		
		public float TimeScale
		{
			get
			{
				return m_timeScaleObject.Value;
			}
		}
		
		/// <summary>
		/// Relays the time-scale object's change notification with its original sender, so
		/// subscribers of TimeScaleChanged receive the TimeScaleValue rather than the actor as
		/// sender.
		/// </summary>
		private void onTimeScaleObjectValueChanged(object sender, EventArgs e)
		{
			if(TimeScaleChanged != null)
			{
				TimeScaleChanged(sender, e);
			}
		}
		
		public event EventHandler TimeScaleChanged;
		#endregion
		
		#region Spawn/Despawn
		/// <summary>
		/// An actor targeted by a cut scene keeps playing while the game manager's pause type is
		/// CutScene, even though the base class reports it paused.
		/// </summary>
		public override bool IsPlaying
		{
			get
			{
				return base.IsPlaying || 
						((m_gameManagerCached.PauseEnabled == EPauseType.CutScene)&& m_targetedByCutScene);
			}
		}
		
		/// <summary>
		/// Set at SpawnStart when a cut-scene pause is active or when a CutSceneStart lists this
		/// actor, and cleared by any CutSceneEnd.
		/// </summary>
		private bool m_targetedByCutScene;
		public bool TargetedByCutScene
		{
			get
			{
				return m_targetedByCutScene;
			}
			protected set
			{
				m_targetedByCutScene = value;
			}
		}
		
		public bool IsSpawning
		{
			get;
			private set;
		}
		public bool HasSpawned
		{
			get;
			protected set;
		}
		/// <summary>
		/// A count rather than a bool, so nested BlockStart events need an equal number of BlockEnd
		/// events before blocking stops.
		/// </summary>
		public bool IsBlocking
		{
			get
			{
				return this.m_isBlockingCount > 0;
			}
		}
		[Header("Block")]
		public bool BlockBothSide = false;
		public bool BlockLockJump
		{
			get
			{
				return this.m_blockLockJumpCount > 0;
			}
		}
		public bool BlockAllowOrientation
		{
			get
			{
				return this.m_blockAllowOrientation > 0;
			}
		}
		/// <summary>
		/// Both send-back flags start false in Awake; a subclass turns them on to make a block
		/// return projectiles.
		/// </summary>
		public bool BlockSendBackProjectile
		{
			get;
			set;
		}
		public bool BlockSendBackProjectileToSender
		{
			get;
			set;
		}
		public bool PushBackOnBlock
		{
			get;
			protected set;
		}

		[Header("Activator")]
		public ActorActivator Activator;
		
		/// <summary>
		/// These three counters are always raised and lowered together by the block Indicator
		/// handlers, so they hold the same value.
		/// </summary>
		protected int m_isBlockingCount = 0;
		protected int m_blockLockJumpCount = 0;
		protected int m_blockAllowOrientation = 0;
		
		/// <summary>
		/// Mirrors DizzinnessCount &gt; 0; written only through that property's setter.
		/// </summary>
		private bool m_isDizzy = false;
		private int m_dizzinessDisableGravity = 0;
		private int m_dizzinessCount = 0;
		
		private BlockAction m_blockAction;
		private OrientationAction m_orientationAction;
		/// <summary>
		/// Whatever action the SpawnStart event carried; EndSpawn stops it, and a null value makes
		/// EndSpawn do nothing.
		/// </summary>
		private AbstractAction m_spawnAction;
		private DespawnAction m_despawnAction;
		private DizzinessInvulnerabilityAction m_dizzinessInvulnerabilityAction;
		
		[Header("ActorHit")]
		public int ActorHitDamages = 25;
		public bool ActorHitCanBeBlocked = true;
		
		/// <summary>
		/// Actors whose contact hit this actor recently blocked. Run ages each entry and drops it
		/// after more than 0.2 s; while an entry exists, ActorHit events from that actor against
		/// this one are cancelled.
		/// </summary>
		private Dictionary<Actor, ActorHitCancelInfo> m_actorHitToCancel = new Dictionary<Actor, ActorHitCancelInfo>();
		public class ActorHitCancelInfo
		{
			public float Timer;
		}
		/// <summary>
		/// Scratch list reused every frame, because removing keys from a Dictionary while
		/// enumerating it throws InvalidOperationException.
		/// </summary>
		private List<Actor> m_actorHitToCancelGarbage = new List<Actor>();
		
		public bool IsInGame
		{
			get;
			protected set;
		}
		public abstract EActorType ActorType
		{
			get;
		}
		public abstract EActorID ActorID
		{
			get;
		}
		public EFeatureChangeReason IsDeadReason
		{
			get;
			private set;
		}
		public IGameElement IsDeadSource
		{
			get;
			set;
		}
		public abstract bool IsDead
		{
			get;
		}
		public bool IsDespawning
		{
			get;
			private set;
		}
		public bool InvulnerabilityToDizziness
		{
			get;
			protected set;
		}
		public bool IsDizzy
		{
			get
			{
				return this.m_isDizzy;
			}
		}
		public bool DizzinessDisableGravity
		{
			get
			{
				return m_dizzinessDisableGravity > 0;
			}
		}
		/// <summary>
		/// The setter keeps m_isDizzy in step, so IsDizzy is true for any positive count.
		/// </summary>
		public int DizzinnessCount
		{
			get
			{
				return this.m_dizzinessCount;
			}
			set
			{
				this.m_dizzinessCount = value;
				this.m_isDizzy = this.m_dizzinessCount > 0;
			}
		}
		public bool DizzinessDisableActorHit
		{
			get
			{
				return this.DizzinessDisableActorHitCount > 0;
			}
		}
		public int DizzinessDisableActorHitCount
		{
			get;
			set;
		}
		
		protected abstract void Initialize();
		
		/// <summary>
		/// One counter per EState value, allocated with 6 slots in Awake, so every EState used here
		/// must convert to an index from 0 to 5.
		/// </summary>
		public int[] States
		{
			get;
			protected set;
		}
		public bool IsBurning
		{
			get
			{
				return this.States[(int)EState.Burning] > 0;
			}
		}
		public bool IsVulnerableToBravery
		{
			get
			{
				return this.States[(int)EState.VulnerabilityToBravery] > 0;
			}
		}
		public bool IsFreezing
		{
			get
			{
				return this.States[(int)EState.Freezing] > 0;
			}
		}
		/// <summary>
		/// For each aegis, the damage factor of each active vulnerability action; the
		/// ModifierFactor case of the life-points handler uses the largest one.
		/// </summary>
		private Dictionary<EAegisType, Dictionary<AbstractAction, float>> m_vulnerabilityToAegis;

		/// <summary>
		/// Running state actions in the order their StateChange Indicator arrived; ClearAllStates
		/// stops them.
		/// </summary>
		protected List<AbstractAction> m_stateActions = new List<AbstractAction>();

		/// <summary>
		/// Created on the first SendBackProjectile call and then reused for later ones.
		/// </summary>
		private ProjectileSendBackAction m_projectileSendBackAction;
		#endregion
		
		#region GameElement
		
		/// <summary>
		/// Every helper and action used by the handlers is built here, so Awake must finish before
		/// OnEnable subscriptions can fire.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			
			this.GroundHelper = new GroundHelper(this);
			this.m_timeScaleObject = new TimeScaleValue(this);
			
			this.States = new int[6];
			
			this.m_vulnerabilityToAegis = new Dictionary<EAegisType, Dictionary<AbstractAction, float>>();
			
			this.HasSpawned = false;
			this.IsInGame = false;
			this.PushBackOnBlock = true;
			this.BlockSendBackProjectile = false;
			this.BlockSendBackProjectileToSender = false;
			
			this.m_blockAction = new BlockAction(this);
			this.m_orientationAction = new OrientationAction(this);
			this.m_despawnAction = new DespawnAction();
			this.m_despawnAction.Actor = this;
			
			this.m_dizzinessInvulnerabilityAction = new DizzinessInvulnerabilityAction();
			this.m_dizzinessInvulnerabilityAction.Target = this;
		}
		
		/// <summary>
		/// Drops references so the destroyed component holds no collections, helpers or actions;
		/// the cut-scene and counter fields are left as they are.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			this.PositionCollider = null;
			this.BodyHitColliders = null;
			this.WeaponHitColliders = null;
			this.Activator = null;
			this.GroundHelper = null;
			this.m_timeScaleObject = null;
			
			this.States = null;
			this.m_vulnerabilityToAegis = null;
			this.m_actorHitToCancel = null;
			this.m_actorHitToCancelGarbage = null;
			this.IsDeadSource = null;
			
			this.m_blockAction = null;
			this.m_orientationAction = null;
			this.m_despawnAction = null;
			this.m_dizzinessInvulnerabilityAction = null;
		}
		
		/// <summary>
		/// A handler registered at several priorities is called once per priority and distinguishes
		/// the calls by args.Priority. Every registration here has a matching removal in OnDisable
		/// with the same event, priority and handler.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			
			EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Indicator, this.OnSpawnStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Validator, this.OnSpawnStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Indicator, this.OnSpawnEndEventHandler);
			
			EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Indicator, this.OnDespawnStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.DespawnEnd, EventDispatcher.EPriority.Indicator, this.OnDespawnEndEventHandler);
			
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Validator, this.OnAttackStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Validator, this.OnAttackPreparationStartEventHandler);
			
			EventDispatcher.Singleton.addEventHandler(EEventType.BlockStart, EventDispatcher.EPriority.Validator, this.OnBlockStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.BlockStart, EventDispatcher.EPriority.Indicator, this.OnBlockStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.BlockEnd, EventDispatcher.EPriority.Validator, this.OnBlockEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.BlockEnd, EventDispatcher.EPriority.Indicator, this.OnBlockEndEventHandler);
			
			EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Validator, this.OnLifePointsChangeEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.ModifierFactor, this.OnLifePointsChangeEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, this.OnLifePointsChangeEventHandler);
			
			EventDispatcher.Singleton.addEventHandler(EEventType.Orientation, EventDispatcher.EPriority.Validator, this.OnOrientationEventHandler);
			
			EventDispatcher.Singleton.addEventHandler(EEventType.ActorHit, EventDispatcher.EPriority.Modifier, this.OnActorHitEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.ActorHit, EventDispatcher.EPriority.Validator, this.OnActorHitEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.ActorHit, EventDispatcher.EPriority.Condition, this.OnActorHitEventHandler);
			
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, this.OnWeaponHitEventHandler);
			
			EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Validator, this.OnDizzinessStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Indicator, this.OnDizzinessStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessEnd, EventDispatcher.EPriority.Indicator, this.OnDizzinessEndEventHandler);
			// The value is read when the component is enabled, and OnDisable reads it again, so a
			// subclass must set it before OnEnable and keep it unchanged while enabled to keep
			// Start and Stop paired.
			if(this.InvulnerabilityToDizziness)
			{
				this.m_dizzinessInvulnerabilityAction.Start();
			}
			
			EventDispatcher.Singleton.addEventHandler(EEventType.StateChange, EventDispatcher.EPriority.Validator, this.OnStateChangeEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.StateChange, EventDispatcher.EPriority.Indicator, this.OnStateChangeEventHandler);
			
			EventDispatcher.Singleton.addEventHandler(EEventType.CutSceneStart, EventDispatcher.EPriority.Indicator, this.OnCutSceneStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.CutSceneEnd, EventDispatcher.EPriority.Indicator, this.OnCutSceneEndEventHandler);
		}
		
		protected override void OnDisable()
		{
			base.OnDisable();
			
			EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Indicator, this.OnSpawnStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Validator, this.OnSpawnStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Indicator, this.OnSpawnEndEventHandler);

			EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Indicator, this.OnDespawnStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnEnd, EventDispatcher.EPriority.Indicator, this.OnDespawnEndEventHandler);

			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Validator, this.OnAttackStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Validator, this.OnAttackPreparationStartEventHandler);

			EventDispatcher.Singleton.removeEventHandler(EEventType.BlockStart, EventDispatcher.EPriority.Validator, this.OnBlockStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.BlockStart, EventDispatcher.EPriority.Indicator, this.OnBlockStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.BlockEnd, EventDispatcher.EPriority.Validator, this.OnBlockEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.BlockEnd, EventDispatcher.EPriority.Indicator, this.OnBlockEndEventHandler);
			
			EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Validator, this.OnLifePointsChangeEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.ModifierFactor, this.OnLifePointsChangeEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, this.OnLifePointsChangeEventHandler);

			EventDispatcher.Singleton.removeEventHandler(EEventType.Orientation, EventDispatcher.EPriority.Validator, this.OnOrientationEventHandler);
			
			EventDispatcher.Singleton.removeEventHandler(EEventType.ActorHit, EventDispatcher.EPriority.Modifier, this.OnActorHitEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.ActorHit, EventDispatcher.EPriority.Validator, this.OnActorHitEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.ActorHit, EventDispatcher.EPriority.Condition, this.OnActorHitEventHandler);

			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, this.OnWeaponHitEventHandler);

			EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Validator, this.OnDizzinessStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Indicator, this.OnDizzinessStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessEnd, EventDispatcher.EPriority.Indicator, this.OnDizzinessEndEventHandler);
			if(this.InvulnerabilityToDizziness)
			{
				this.m_dizzinessInvulnerabilityAction.Stop();
			}

			EventDispatcher.Singleton.removeEventHandler(EEventType.StateChange, EventDispatcher.EPriority.Validator, this.OnStateChangeEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.StateChange, EventDispatcher.EPriority.Indicator, this.OnStateChangeEventHandler);
			
			EventDispatcher.Singleton.removeEventHandler(EEventType.CutSceneStart, EventDispatcher.EPriority.Indicator, this.OnCutSceneStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.CutSceneEnd, EventDispatcher.EPriority.Indicator, this.OnCutSceneEndEventHandler);
		}	
		
		/// <summary>
		/// Per-frame update: ages the blocked-hit cancel list, then advances the airborne timer.
		/// </summary>
		public override void Run()
		{
			base.Run();
			
			if(this.m_actorHitToCancel.Count > 0)
			{
				foreach(KeyValuePair<Actor, ActorHitCancelInfo> item in this.m_actorHitToCancel)
				{
					item.Value.Timer += Time.deltaTime;
					// Example: an entry created with Timer 0 at 60 fps gains about 0.0167 per
					// frame and passes 0.2 after roughly 12 to 13 frames, at which point it is
					// queued for removal.
					if(item.Value.Timer > 0.2f)
					{
						this.m_actorHitToCancelGarbage.Add(item.Key);
					}
				}
				for(int i = 0; i < this.m_actorHitToCancelGarbage.Count; i++)
				{
					this.m_actorHitToCancel.Remove(this.m_actorHitToCancelGarbage[i]);
				}
				this.m_actorHitToCancelGarbage.Clear();
			}
			
			// Runs after base.Run, using the ground state as it stands after that call.
			if(!this.IsGrounded)
			{
				this.m_timeWithoutGround += Time.deltaTime;
			}
		}
		#endregion
		
		#region Lifecycle
		public void EndSpawn()
		{
			if(this.m_spawnAction != null)
			{
				this.m_spawnAction.Stop();
			}
		}
		/// <summary>
		/// The Validator pass rejects a second spawn and records the spawn frame for the
		/// GroundHelper; the Indicator pass does the actual set-up.
		/// </summary>
		private void OnSpawnStartEventHandler(PankapuEventArgs args)
		{
			SpawnStartEvent e = args.Event as SpawnStartEvent;
			if(e.Target == this)
			{
				switch(args.Priority)
				{
					case EventDispatcher.EPriority.Validator:
						if(this.IsSpawning || this.HasSpawned)
						{
							e.IsCancelled = true;
							Debug.LogWarning("Trying to spawn an actor who has already spawned");
						}
						else
						{
							this.GroundHelper.SpawnFrame = Time.frameCount;
						}
						break;
					case EventDispatcher.EPriority.Indicator:
						this.m_spawnAction = e.Action;
						this.IsSpawning = true;
						this.InteractWithPlatforms = true;
						// Tests the CutScene bit of the pause flags, so an actor spawned during a
						// cut scene keeps playing through it.
						if((InSceneSingleton<GameManager>.Singleton.PauseEnabled&EPauseType.CutScene) != 0)
						{
							m_targetedByCutScene = true;
						}
						// The time-scale object is initialised and subscribed before Initialize,
						// so subclass set-up can already read TimeScale.
						this.m_timeScaleObject.Initialize();
						this.m_timeScaleObject.ValueChanged += this.onTimeScaleObjectValueChanged;
						
						this.Initialize();
						break;
				}
			}
		}
		
		/// <summary>
		/// IsInGame only becomes true here, so until SpawnEnd the Validator cases below cancel
		/// attacks, blocks, orientation and hits for this actor.
		/// </summary>
		private void OnSpawnEndEventHandler(PankapuEventArgs args)
		{
			SpawnEndEvent e = args.Event as SpawnEndEvent;
			if(e.Target == this)
			{
				switch(args.Priority)
				{
					case EventDispatcher.EPriority.Indicator:
						this.HasSpawned = true;
						this.IsInGame = true;
						this.IsSpawning = false;
						
						this.onSpawnEndIndicatorImpl();
						break;
				}
			}
		}
		
		protected virtual void onSpawnEndIndicatorImpl()
		{
		}
		
		/// <summary>
		/// All three Start*Despawn methods share one DespawnAction; a request while it is running
		/// is ignored and returns false, so death cannot restart a despawn already under way.
		/// </summary>
		public bool StartInstantDespawn()
		{
			if(!this.m_despawnAction.IsRunning)
			{
				this.m_despawnAction.InstantDespawn = true;
				this.m_despawnAction.LookupDespawnID = string.Empty;
				this.m_despawnAction.Start();
				
				return true;
			}
			return false;
		}
		public bool StartDeathDespawn()
		{
			if(!this.m_despawnAction.IsRunning)
			{
				this.m_despawnAction.InstantDespawn = false;
				this.m_despawnAction.LookupDespawnID = string.Empty;
				this.m_despawnAction.Start();
				
				return true;
			}
			return false;
		}
		/// <summary>
		/// Same as StartDeathDespawn but passes the given despawn ID to the action.
		/// </summary>
		public bool StartDespawn(string despawnID)
		{
			if(!this.m_despawnAction.IsRunning)
			{
				this.m_despawnAction.InstantDespawn = false;
				this.m_despawnAction.LookupDespawnID = despawnID;
				this.m_despawnAction.Start();
				
				return true;
			}
			return false;
		}
		public void EndDespawn()
		{
			this.m_despawnAction.Stop();
		}
		/// <summary>
		/// IsInGame is cleared first so that later validators refuse new actions, then any block is
		/// ended before the subclass hook runs.
		/// </summary>
		private void OnDespawnStartEventHandler(PankapuEventArgs args)
		{
			DespawnStartEvent e = args.Event as DespawnStartEvent;
			if(e.Target == this)
			{
				switch(args.Priority)
				{
					case EventDispatcher.EPriority.Indicator:
						this.IsInGame = false;
						this.IsDespawning = true;
						
						this.EndBlock();
						
						this.despawnStartImpl(e);
						break;
				}
			}
		}
		/// <summary>
		/// No priority switch is needed because the handler is registered only at Indicator.
		/// Clearing HasSpawned is what lets a later SpawnStart pass its Validator, and ClearGround
		/// runs while GroundHelper still exists.
		/// </summary>
		private void OnDespawnEndEventHandler(PankapuEventArgs args)
		{
			DespawnEndEvent e = args.Event as DespawnEndEvent;
			if(e.Target == this)
			{
				this.m_timeScaleObject.ValueChanged -= this.onTimeScaleObjectValueChanged;
				this.m_timeScaleObject.Uninitialize();
				
				this.HasSpawned = false;
				this.IsDespawning = false;
				
				this.ClearGround();
				
				this.despawnEndImpl(e);
			}
		}
		
		protected virtual void despawnStartImpl(DespawnStartEvent e)
		{
			
		}
		protected virtual void despawnEndImpl(DespawnEndEvent e)
		{
			
		}
		#endregion
		
		#region Orientation
		/// <summary>
		/// Orientation goes through the action and its event, so the validator below can refuse it.
		/// </summary>
		public void SetOrientation(bool lookingToTheRight)
		{
			this.m_orientationAction.LookingToTheRight = lookingToTheRight;
			this.m_orientationAction.Start();
		}
		private void OnOrientationEventHandler(PankapuEventArgs args)
		{
			OrientationEvent e = args.Event as OrientationEvent;
			if(e.Target == this)
			{
				switch(args.Priority)
				{
					// The subclass hook runs after the base checks even when the event is already
					// cancelled, and it may cancel further.
					case EventDispatcher.EPriority.Validator:
						if(this.IsDizzy)
						{
							e.IsCancelled = true;
						}
						if(!this.IsInGame)
						{
							e.IsCancelled = true;
						}
						
						this.orientationValidationImpl(e);
						break;
				}
			}
		}
		
		protected virtual void orientationValidationImpl(OrientationEvent e)
		{
			
		}
		#endregion
		
		#region Attack
		/// <summary>
		/// Filters on the weapon's owner rather than a target, since the attacker is the actor
		/// concerned.
		/// </summary>
		private void OnAttackStartEventHandler(PankapuEventArgs args)
		{
			AttackStartEvent e = args.Event as AttackStartEvent;
			if(e.Weapon.Owner == this)
			{
				switch(args.Priority)
				{
					case EventDispatcher.EPriority.Validator:
						// A blocking, dizzy or out-of-game actor cannot start an attack; the
						// checks only ever set IsCancelled, never clear it.
						if(this.IsBlocking)
						{
							e.IsCancelled = true;
						}
						if(this.IsDizzy)
						{
							e.IsCancelled = true;
						}
						if(!this.IsInGame)
						{
							e.IsCancelled = true;
						}
						
						this.onAttackStartValidatorImpl(e);
						break;
				}
			}
		}

		protected virtual void onAttackStartValidatorImpl(AttackStartEvent e)
		{
		}

		/// <summary>
		/// Unlike AttackStart this validator ignores blocking, so an attack can be prepared while
		/// blocking but not started until the block ends.
		/// </summary>
		private void OnAttackPreparationStartEventHandler(PankapuEventArgs args)
		{
			AttackPreparationStartEvent e = args.Event as AttackPreparationStartEvent;
			if(e.Weapon.Owner == this)
			{
				switch(args.Priority)
				{
					case EventDispatcher.EPriority.Validator:
						if(this.IsDizzy)
						{
							e.IsCancelled = true;
						}
						if(!this.IsInGame)
						{
							e.IsCancelled = true;
						}
						break;
				}
			}
		}
		#endregion
		
		#region Block
		/// <summary>
		/// StartBlock and EndBlock only run the BlockAction; the counters change in the event
		/// handlers below.
		/// </summary>
		public void StartBlock()
		{
			this.m_blockAction.Start();
		}
		
		public void EndBlock()
		{
			this.m_blockAction.Stop();
		}
		
		private void OnBlockStartEventHandler(PankapuEventArgs args)
		{
			BlockStartEvent e = args.Event as BlockStartEvent;
			if(e.Actor == this)
			{
				switch(args.Priority)
				{
					case EventDispatcher.EPriority.Validator:
						if(this.IsDizzy)
						{
							e.IsCancelled = true;
						}
						if(!this.IsInGame)
						{
							e.IsCancelled = true;
						}
						break;
					// Each accepted BlockStart raises all three counters by one; for example, two
					// overlapping blocks give a count of 2 and IsBlocking stays true after the
					// first BlockEnd.
					case EventDispatcher.EPriority.Indicator:
						this.m_blockLockJumpCount++;
						this.m_blockAllowOrientation++;
						this.m_isBlockingCount++;
						break;
				}
			}
		}

		private void OnBlockEndEventHandler(PankapuEventArgs args)
		{
			BlockEndEvent e = args.Event as BlockEndEvent;
			if(e.Actor == this)
			{
				switch(args.Priority)
				{
					// Cancelling BlockEnd while not blocking keeps the counters from going below
					// zero, such as when EndBlock is called at despawn without an active block.
					case EventDispatcher.EPriority.Validator:
						if(!this.IsBlocking)
						{
							e.IsCancelled = true;
						}
						break;
					case EventDispatcher.EPriority.Indicator:
						this.m_blockLockJumpCount--;
						this.m_blockAllowOrientation--;
						this.m_isBlockingCount--;
						break;
				}
			}
		}
		#endregion
		
		#region Dizziness
		private void OnDizzinessStartEventHandler(PankapuEventArgs args)
		{
			DizzinnessStartEvent e = args.Event as DizzinnessStartEvent;
			if(e.Actor == this)
			{
				switch(args.Priority)
				{
					case EventDispatcher.EPriority.Validator:
						// A frozen or out-of-game actor cannot become dizzy.
						if(!this.IsInGame || this.IsFreezing)
						{
							e.IsCancelled = true;
						}
						break;
					case EventDispatcher.EPriority.Indicator:
						// Dizziness, gravity disabling and hit disabling are counted separately,
						// so each flag stays on until every start that set it has a matching end.
						this.DizzinnessCount++;
						
						if(e.DisableGravity)
						{
							this.m_dizzinessDisableGravity++;
						}
						
						if(e.DisableActorHit)
						{
							this.DizzinessDisableActorHitCount++;
						}
						break;
				}
			}
		}
		/// <summary>
		/// Decrements use the end event's own DisableGravity and DisableActorHit flags, which must
		/// match those of the start event, or the counters drift.
		/// </summary>
		private void OnDizzinessEndEventHandler(PankapuEventArgs args)
		{
			DizzinnessEndEvent e = args.Event as DizzinnessEndEvent;
			if(e.Actor == this)
			{
				switch(args.Priority)
				{
					case EventDispatcher.EPriority.Indicator:
						this.DizzinnessCount--;
						
						if(e.DisableGravity)
						{
							this.m_dizzinessDisableGravity--;
						}
						
						if(e.DisableActorHit)
						{
							this.DizzinessDisableActorHitCount--;
						}
						break;
				}
			}
		}
		#endregion
		
		#region State
		/// <summary>
		/// Walks backwards so that, if stopping an action removes it from m_stateActions through
		/// the StateChange removal handler, the remaining lower indices stay valid.
		/// </summary>
		public void ClearAllStates()
		{
			for(int i = this.m_stateActions.Count-1; i >= 0; --i)
			{
				this.m_stateActions[i].Stop();
			}
		}
		private void OnStateChangeEventHandler(PankapuEventArgs args)
		{
			StateChangeEvent e = args.Event as StateChangeEvent;
			if(e.Target == this)
			{
				switch(args.Priority)
				{
					case EventDispatcher.EPriority.Validator:
						// A dead actor accepts no new states, but removals are always allowed so
						// running states can still end.
						if(e.Add && this.IsDead)
						{
							e.IsCancelled = true;
						}
						break;
					case EventDispatcher.EPriority.Indicator:
						if(e.Add)
						{
							this.m_stateActions.Add(e.Action);
							
							// Example: two burning actions make States[Burning] equal 2, and
							// IsBurning stays true until both removal events have run.
							this.States[(int)e.State]++;
							switch(e.State)
							{
								case EState.VulnerabilityToBravery:
									this.addVulnerabilityToAegis(EAegisType.Bravery, e.Action);
									break;
								case EState.VulnerabilityToArdour:
									this.addVulnerabilityToAegis(EAegisType.Ardour, e.Action);
									break;
								case EState.VulnerabilityToFaith:
									this.addVulnerabilityToAegis(EAegisType.Faith, e.Action);
									break;
							}
						}
						else
						{
							// Removal mirrors addition in reverse: vulnerability entry first, then
							// the action list, then the counter.
							switch(e.State)
							{
								case EState.VulnerabilityToBravery:
									this.removeVulnerabilityToAegis(EAegisType.Bravery, e.Action);
									break;
								case EState.VulnerabilityToArdour:
									this.removeVulnerabilityToAegis(EAegisType.Ardour, e.Action);
									break;
								case EState.VulnerabilityToFaith:
									this.removeVulnerabilityToAegis(EAegisType.Faith, e.Action);
									break;
							}
							
							this.m_stateActions.Remove(e.Action);
							
							this.States[(int)e.State]--;
						}
						break;
				}
			}
		}
		private void addVulnerabilityToAegis(EAegisType aegis, AbstractAction action)
		{
			// The action must be a VulnerabilityToAegisAction, or the cast yields null and reading
			// DamagesFactor throws.
			VulnerabilityToAegisAction vtaa = action as VulnerabilityToAegisAction;
			
			if(!this.m_vulnerabilityToAegis.ContainsKey(aegis))
			{
				this.m_vulnerabilityToAegis[aegis] = new Dictionary<AbstractAction, float>();
			}
			// Dictionary.Add throws on a duplicate key, so one action can be registered only once
			// per aegis.
			this.m_vulnerabilityToAegis[aegis].Add(action, vtaa.DamagesFactor);
		}
		/// <summary>
		/// Tolerates a released dictionary and unknown aegis or action; Dictionary.Remove simply
		/// returns false for a missing key.
		/// </summary>
		private void removeVulnerabilityToAegis(EAegisType aegis, AbstractAction action)
		{
			if(this.m_vulnerabilityToAegis == null)
			{
				return;
			}
			
			if(this.m_vulnerabilityToAegis.ContainsKey(aegis))
			{
				this.m_vulnerabilityToAegis[aegis].Remove(action);
			} 
		}
		#endregion

		#region ProjectileSendBack
		/// <summary>
		/// One send-back action is reused for every projectile, with its weapon and direction
		/// overwritten before each Start.
		/// </summary>
		public void SendBackProjectile(Projectile proj, bool sendBackToSender)
		{
			if(this.m_projectileSendBackAction == null)
			{
				this.m_projectileSendBackAction = new ProjectileSendBackAction();
				this.m_projectileSendBackAction.SendBackSource = this;
			}
			
			this.m_projectileSendBackAction.Weapon = proj;
			this.m_projectileSendBackAction.SendBackToSender = sendBackToSender;
			this.m_projectileSendBackAction.Start();
		}
		#endregion
		
		#region Actor/Weapon
		/// <summary>
		/// Example: facing ForwardDirection (1,0) at x = 0, a point at x = 2 gives a dot of 2 and
		/// is blocked, while x = -2 gives -2 and is blocked only when BlockBothSide is set. The
		/// Vector3 difference converts to Vector2, dropping z.
		/// </summary>
		public bool CheckBlock(Vector3 otherPosition)
		{
			return (this.IsBlocking && 
			        (this.BlockBothSide || 
			        	(Vector2.Dot(otherPosition - this.Position, ForwardDirection) > 0)));
		}

		/// <summary>
		/// ActorHit is a contact between actors listed in e.Actors; there is no target filter, so
		/// every actor in the list handles the event from its own side at each priority.
		/// </summary>
		private void OnActorHitEventHandler(PankapuEventArgs args)
		{
			ActorHitEvent e = args.Event as ActorHitEvent;
			switch(args.Priority)
			{
				case EventDispatcher.EPriority.Modifier:
					if(e.Actors.Contains(this) && this.IsBlocking)
					{
						// The other actor is taken as the last entry in e.Actors that is not this
						// actor.
						Actor other = null;
						for(int i = 0; i < e.Actors.Count; i++)
						{
							Actor actor = e.Actors[i];
							if(actor != this)
							{
								other = actor;
							}
						}
						// The blocking test is the same as CheckBlock, applied to the other
						// actor's position; a hit that cannot be blocked bypasses it.
						if(other.ActorHitCanBeBlocked)
						{
							if(this.BlockBothSide || 
								(Vector2.Dot(other.Position - this.Position, ForwardDirection) > 0))
							{
								e.IsBlocked = true;
								e.BlockingActors.Add(this);
								e.PushBack = this.PushBackOnBlock;
							}
						}
					}
					break;
				case EventDispatcher.EPriority.Validator:
					if(e.Actors.Contains(this))
					{
						// Out-of-game, hit-disabling dizziness or freezing cancels the contact;
						// otherwise a contact from an actor in the recent-block list is cancelled,
						// which stops one blocked body from registering a new hit each frame.
						if(!this.IsInGame || this.DizzinessDisableActorHit || this.IsFreezing)
						{
							e.IsCancelled = true;
						}
						else if(this.m_actorHitToCancel.Count > 0)
						{
							Actor actorHit = null;
							for(int i = 0; i < e.Actors.Count; i++)
							{
								Actor actor = e.Actors[i];
								if(actor != this)
								{
									actorHit = actor;
								}
							}
							if(this.m_actorHitToCancel.ContainsKey(actorHit))
							{
								e.IsCancelled = true;
							}
						}
					}
					break;
				case EventDispatcher.EPriority.Condition:
					if(e.Actors.Contains(this))
					{
						// Only enemies and the lure deal contact damage; other actors just take
						// part in the event.
						if(this.ActorType == EActorType.Enemy ||
							this.ActorID == EActorID.PankapuLure)
						{
							Actor other = null;
							for(int i = 0; i < e.Actors.Count; i++)
							{
								Actor actor = e.Actors[i];
								if(actor != this)
								{
									other = actor;
								}
							}
							
							if(e.IsBlocked)
							{
								// A blocked contact deals no damage and instead starts the 0.2 s
								// cancel window against that actor.
								m_actorHitToCancel.Add(other, new ActorHitCancelInfo());
							}
							else if(this.ActorHitDamages > 0)
							{
								FeatureChangeAction featureChangeAction = ActionPool<FeatureChangeAction>.GetAction();
								featureChangeAction.Target = other;
								featureChangeAction.FeatureType = EFeatureType.LifePoints;
								featureChangeAction.Operation = EOperationType.Add;
								// Damage is applied as a negative addition; for example
								// ActorHitDamages 25 gives a modifier of -25 on the other actor's
								// life points.
								featureChangeAction.BaseModifier = -this.ActorHitDamages;
								featureChangeAction.Reason = EFeatureChangeReason.ActorHit;
								featureChangeAction.Source = this;
								featureChangeAction.Start();
							}
						}
					}
					break;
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
						// A weapon hit is blocked only when this actor is blocking, the current
						// combo allows blocking, and the weapon lies in front of the actor or
						// BlockBothSide is set.
						if(this.IsBlocking && e.Weapon.CurrentCombo.CanBeBlocked)
						{
							if(this.BlockBothSide || 
								(Vector2.Dot((e.Weapon.IsProjectile?(e.Weapon as Projectile).LastFramePosition:e.Weapon.Position) - this.Position, ForwardDirection) > 0))
							{
								e.IsBlocked = true;
							}
						}
						// Projectiles are sent back when the touched actor collider is marked for
						// it, or when the hit was blocked and BlockSendBackProjectile is on; the
						// projectile must allow it, and a frozen actor never sends back. A
						// send-back also forces IsBlocked.
						if(e.Weapon.IsProjectile)
						{
							if(!this.IsFreezing)
							{
								if((e.ActorCollider && e.ActorCollider.SendBackProjectile) ||
									(e.IsBlocked && this.BlockSendBackProjectile))
								{
									Projectile proj = e.Weapon as Projectile;
									if(proj.SendBackAllowed)
									{
										e.IsBlocked = true;
										e.SendBackSource = this;
										e.SendBackToSender = this.BlockSendBackProjectileToSender;
									}
								}
							}
						}
						break;
				}
			}
		}
		#endregion
		
		#region LifePoints
		/// <summary>
		/// Handles life-point changes where this actor is either the target or the source.
		/// </summary>
		private void OnLifePointsChangeEventHandler(PankapuEventArgs args)
		{
			LifePointsChangeEvent e = args.Event as LifePointsChangeEvent;
			switch(args.Priority)
			{
				case EventDispatcher.EPriority.Validator:
					// Respawn changes pass whatever the actor's state; otherwise an out-of-game
					// target cancels the change.
					if(e.Reason != EFeatureChangeReason.Respawn)
					{
						if(this.Equals(e.Target))
						{
							if(!this.IsInGame)
							{
								e.IsCancelled = true;
							}	
						}
						else if(this.Equals(e.Source))
						{
							// An out-of-game source still lands AttackHit and Steal changes, but
							// its other changes are cancelled.
							if(!this.IsInGame &&
								e.Reason != EFeatureChangeReason.AttackHit &&
								e.Reason != EFeatureChangeReason.Steal)
							{
								e.IsCancelled = true;
							}
						}
					}
					break;
				case EventDispatcher.EPriority.ModifierFactor:
					if(this.Equals(e.Target))
					{
						// Only damage (a negative modifier) from a known aegis is scaled. The
						// factor is the largest active vulnerability, never below 1. Example:
						// modifier -20 with factors 1.5 and 2 gives factor 2, so Modify receives
						// -20 * (2 - 1) = -20; an empty set gives factor 1 and Modify receives 0.
						if(e.Modifier < 0)
						{
							if(e.SourceAegis != EAegisType.None)
							{
								if(this.m_vulnerabilityToAegis.ContainsKey(e.SourceAegis))
								{
									float factor = 1;
									foreach(KeyValuePair<AbstractAction, float> item in this.m_vulnerabilityToAegis[e.SourceAegis])
									{
										factor = Mathf.Max(factor, item.Value);
									}
									
									e.Modify(e.Modifier * (factor-1));
								}
							}
						}
					}
					break;
				case EventDispatcher.EPriority.Condition:
					if(this.Equals(e.Target))
					{
						// When IsDead is true at this stage, the reason and source are recorded,
						// and for a lethal zone the source is the zone's own Source.
						if(this.IsDead)
						{
							this.IsDeadReason = e.Reason;
							if(e.Reason == EFeatureChangeReason.LethalZone)
							{
								LethalZone lethalZone = e.Source as LethalZone;
								this.IsDeadSource = lethalZone.Source;
							}
							else
							{
								this.IsDeadSource = e.Source;
							}
							this.StartDeathDespawn();
						}
						else
						{
							// A surviving actor that took contact damage gets 0.6 s of hit
							// invulnerability.
							if(e.Reason == EFeatureChangeReason.ActorHit)
							{
								ActorHitInvulnerabilityAction ahia = ActionPool<ActorHitInvulnerabilityAction>.GetAction();
								ahia.Target = this;
								ahia.Duration = 0.6f;
								ahia.Reason = EInvulnerabilityReason.Hit;
								ahia.Start();
							}
							
							// Dizziness requested by the change is started with this actor as its
							// own source and the LethalZone reason.
							if(e.CauseDizziness)
							{
								DizzinessAction dizzinessAction = ActionPool<DizzinessAction>.GetAction();
								dizzinessAction.Target = this;
								dizzinessAction.Source = this;
								dizzinessAction.Reason = EDizzinessReason.LethalZone;
								dizzinessAction.Start();
							}
						}
					}
					else if(this.Equals(e.Source))
					{
						// When this actor's contact damage lands, the target is made dizzy.
						// Together with the Condition case of OnActorHitEventHandler, an unblocked
						// enemy contact both damages the other actor and stuns it.
						switch(e.Reason)
						{
							case EFeatureChangeReason.ActorHit:
								Actor target = e.Target as Actor;
								if(target != null)
								{
									DizzinessAction dizzinessAction = ActionPool<DizzinessAction>.GetAction();
									dizzinessAction.Target = target;
									dizzinessAction.Source = this;
									dizzinessAction.Reason = EDizzinessReason.ActorHit;
									dizzinessAction.Start();
								}
								break;
						}
					}
					break;
			}
		}
		#endregion
		
		#region CutScene
		private void OnCutSceneStartEventHandler(PankapuEventArgs args)
		{
			CutSceneStartEvent e = args.Event as CutSceneStartEvent;
			
			// Marks the actor as playing through the cut scene only when the event lists it.
			if(e.TargetedActors.ContainsKey(this))
			{
				m_targetedByCutScene = true;
			}
		}

		private void OnCutSceneEndEventHandler(PankapuEventArgs args)
		{
			// Any cut-scene end clears the flag, whatever actors the ending cut scene targeted.
			if(m_targetedByCutScene)
			{
				m_targetedByCutScene = false;
			}
		}
		#endregion
	}
	#endregion
}
