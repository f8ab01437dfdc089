/*
 * Drives the player character's Spine skeletons and visual effects from gameplay events. OnEnable
 * registers about thirty handlers on EventDispatcher.Singleton and OnDisable removes the same
 * ones. Each handler plays animations, toggles effect objects and raises or lowers
 * BlockingAnimationCount, with increments at the start of an action matched by decrements at its
 * end. SetAegis swaps the active skeleton among three bodies, one per aegis. Spawn, despawn and
 * death hand control to effect objects whose one-shot callbacks call Actor.EndSpawn or
 * Actor.EndDespawn. Run cycles the forbidden-aegis warnings when more than one is shown.
 */
using UnityEngine;
using System.Collections.Generic;
using Spine;
using Spine.Unity;
using System;
using static Pankapu.Helper.Math;

namespace Pankapu
{
	/// <summary>
	/// Most handlers compare the event's target, actor or source with Actor before acting, because
	/// they are registered globally and receive events for every actor. The nebula, loot and mudjin
	/// handlers have no such check.
	/// </summary>
	public class PlayerAnimator : GravityActorAnimator
	{
		#region Skeleton Reference
		/// <summary>
		/// One SkeletonAnimation per aegis. SetAegis assigns one of them to Skeleton. Each Switch
		/// object is activated when a change to that aegis starts.
		/// </summary>
		public SkeletonAnimation BraveryBody;
		public GameObject BraverySwitch;
		public SkeletonAnimation ArdourBody;
		public GameObject ArdourSwitch;
		public SkeletonAnimation FaithBody;
		public GameObject FaithSwitch;
		#endregion

		#region Particle Reference
		/// <summary>
		/// JumpFX is activated on a regular ground jump and DoubleJumpFX on an air jump. Each
		/// landing effect emits one particle after a fall longer than 2 units.
		/// </summary>
		public Transform JumpFX;
		public ParticleSystem DoubleJumpFX;
		public ParticleSystem LandingLeftFX;
		public ParticleSystem LandingRightFX;
		/// <summary>
		/// Restarted when a change of action points is cancelled.
		/// </summary>
		public GameObject ActionPointsNeededFX;
		public GameObject OrbLifeTakenFX;
		public Animator LutaniteFragmentGainFX;
		[Tooltip("FX for death animation")]
		public GameObject _fxDeathObject;
		protected DeathFX m_deathFX;
		[Tooltip("FX for respawn animation")]
		public GameObject _fxSpawnObject;
		protected SpawnFX m_spawnFX;
		/// <summary>
		/// Activated whenever a hit or grapple on the player is blocked, together with
		/// m_blockHitAnimations.
		/// </summary>
		public AnimatorController GuardFX;
		#endregion

		#region FXs
		[Header("FXs")]
		public AnimatorController TeleportToLureFX;
		/// <summary>
		/// Given to m_lifeStealPool in Awake. Displays taken from the pool show life being stolen
		/// from another target.
		/// </summary>
		public PankapuLifeStealDisplay LifeStealPrefab;
		/// <summary>
		/// Emission stays on while m_sandFallCount is above zero.
		/// </summary>
		public ParticleSystem SandFallFX;
		#endregion

		#region Nebula Equip FX
		[Header("Nebula Equip FX")]
		public GameObject NebulaSwitchFX;
		public SpriteRenderer NebulaSwitchFXAdd;
		public Color NebulaSwitchFXUndefined;
		public Color NebulaSwitchFXSuwata;
		public Color NebulaSwitchFXInyan;
		public Color NebulaSwitchFXTimako;
		public Color NebulaSwitchFXUspewa;
		/// <summary>
		/// One equip effect per nebula group, activated when a nebula of that group is equipped.
		/// </summary>
		public ParticleSystemController SuwataEquipFX;
		public ParticleSystemController InyanEquipFX;
		public ParticleSystemController TimakoEquipFX;
		public ParticleSystemController UspewaEquipFX;
		#endregion

		#region ForbidAegisFX
		[Header("ForbidAegisFX")]
		public GameObject ForbidBraveryFX;
		public AmbientZone ForbidBraveryAmbient;
		public GameObject ForbidArdourFX;
		public AmbientZone ForbidArdourAmbient;
		public GameObject ForbidFaithFX;
		public AmbientZone ForbidFaithAmbient;
        /// <summary>
        /// These two lists run in parallel: index i in both refers to the same aegis, because
        /// entries are added and removed in pairs. Run and the forbid handlers depend on this to
        /// toggle the effect and its ambient at the same index.
        /// </summary>
        protected List<GameObject> m_forbidAegisFxEnabled = new List<GameObject>();
        protected List<AmbientZone> m_forbidAegisAmbientEnabled = new List<AmbientZone>();
        /// <summary>
        /// Seconds each warning stays visible while several forbidden-aegis warnings take turns.
        /// </summary>
        public float ForbidAegisAlternateTick = 5f;
		#endregion

		#region Animation Name
		/// <summary>
		/// Names of Spine animations in the player skeletons. DEATH, HIT, SPECIAL_ATTACK and the
		/// other names that are not declared here come from the base classes.
		/// </summary>
		private const string CHARGE_ANIMATION = "OK_run_shield";
		private const string STOMP_ANIMATION = "OK_air_stomp";
		private const string STOMP_RECOVER_ANIMATION = "OK_air_stomp_recover";
		private const string SPECIAL_AIR_ATTACK_ANIMATION = "OK_specialAttackAir";
		private const string SPECIAL_ATTACK_INYAN_STARTUP_ANIMATION = "OK_specialAttackInyan_01_startup";
		private const string SPECIAL_ATTACK_INYAN_CYCLE_ANIMATION = "OK_specialAttackInyan_02_cycle";
		private const string SPECIAL_ATTACK_INYAN_RECOVER_ANIMATION = "OK_specialAttackInyan_03_recover";
		/// <summary>
		/// A one-shot hit reaction followed by a looping block cycle. It is played by the
		/// actor-hit, grapple-try and weapon-hit handlers whenever a block succeeds.
		/// </summary>
		ActorAnimator.AnimationInfo[] m_blockHitAnimations = new ActorAnimator.AnimationInfo[]
			{
				new ActorAnimator.AnimationInfo("OK_block_hit", false, 0f, 0f),
				new ActorAnimator.AnimationInfo("OK_block_02_cycle", true, 0f, 0f)
			};
		private const string SPECIAL_ATTACK_CHARGE_RELEASE_ANIMATION = "OK_specialAttack_charge_03_release";
		/// <summary>
		/// Bravery special attack used when the equipped nebula is in the Inyan group: a startup,
		/// then a looping cycle. The loop continues until the laser beam weapon is deactivated and
		/// the recover animation plays. The end of the recover animation closes the special
		/// weapon's attack.
		/// </summary>
		ActorAnimator.AnimationInfo[] m_braveryInyanAttackAnimations = new ActorAnimator.AnimationInfo[]
			{
				new ActorAnimator.AnimationInfo(SPECIAL_ATTACK_INYAN_STARTUP_ANIMATION, false, 0f, 0f),
				new ActorAnimator.AnimationInfo(SPECIAL_ATTACK_INYAN_CYCLE_ANIMATION, true, 0f, 0f)
			};
		private const string JUMP_FLOAT_ANIMATION = "OK_Jump_float";
		private const string GRAPPLED_ANIMATION = "OK_choppe";
		private const string DOUBLE_JUMP_RISE_ANIMATION = "OK_doublejump_rise";
		private const string WALL_JUMP_ANIMATION = "OK_wallJump";
		private const string STUN_ANIMATION = "OK_stun";
		#endregion

		#region Events
		/// <summary>
		/// Spine event name that onAnimationEvent compares with incoming events to start the Ardour
		/// dodge push.
		/// </summary>
		public const string ARDOUR_DODGE_MOVE_EVENT = "ardourDodgeMove";
		public const string FORGE_ACTIVATION_EVENT = "forgeActivation";
		#endregion

		#region Animation Name
		public const string FORGE_ANIMATION = "OK_forge";
		#endregion

		#region Vars
		/// <summary>
		/// Number of sand-fall zones applied to this actor right now: +1 when one is applied, -1
		/// when it is removed.
		/// </summary>
		protected int m_sandFallCount;
		protected float m_fallDistance;
		/// <summary>
		/// True while a double-jump rise holds one BlockingAnimationCount increment. Whichever
		/// comes first, the landing or the end of the rise animation, clears it and releases that
		/// increment, so it is released once.
		/// </summary>
		protected bool m_doubleJumpEnabled;
		/// <summary>
		/// Direction of the last dodge. It chooses the dodge animation and the sign of the Ardour
		/// dodge push.
		/// </summary>
		protected bool m_dodgeForward;
		/// <summary>
		/// While charging, blocked actor hits do not show the guard effect or the block-hit
		/// animations.
		/// </summary>
		protected bool m_isCharging;
		/// <summary>
		/// Cycling state for forbidden-aegis warnings: whether cycling is on, seconds since the
		/// last switch, and the index into the parallel lists of the warning now shown.
		/// </summary>
		protected bool m_alternateForbidAegisTimerEnabled;
        protected float m_alternateForbidAegisTimer;
        protected int m_alternateForbidAegisIndex;
		/// <summary>
		/// Handle of the stun stars from ActorStunStarsManager. -1 means no stars are spawned.
		/// </summary>
		private int m_starsId = -1;
		#endregion

		#region Actor
		/// <summary>
		/// Actor cast to Player in Awake. The cast gives null if Actor is not a Player.
		/// </summary>
		public Player Player
		{
			get;
			protected set;
		}
		#endregion

		#region Spawn ID
		/// <summary>
		/// Compared with SpawnStartEvent.SpawnID. Respawn and Teleport use the SpawnFX sequence,
		/// and ItopiaTeleport uses a tint fade with TeleportToLureFX.
		/// </summary>
		public const string SPAWN_ID_RESPAWN = "Respawn";
		public const string SPAWN_ID_TELEPORT = "Teleport";
		public const string SPAWN_ID_ITOPIA_TELEPORT = "ItopiaTeleport";
		#endregion

		#region Despawn ID
		/// <summary>
		/// Compared with DespawnStartEvent.DespawnID. In despawnStartImpl only Teleport,
		/// TeleportToLure and ItopiaTeleport, plus the inherited DESPAWN_ID_DEATH, start an
		/// animation.
		/// </summary>
		public const string DESPAWN_ID_TELEPORT = "Teleport";
		public const string DESPAWN_ID_TELEPORT_TO_LURE = "TeleportToLure";
		public const string DESPAWN_ID_TO_LEFT = "ToLeft";
		public const string DESPAWN_ID_TO_RIGHT = "ToRight";
		public const string DESPAWN_ID_ITOPIA_TELEPORT = "ItopiaTeleport";
		public const string DESPAWN_ID_IMMOBILE = "Immobile";
		#endregion

        MonoBehaviourPool<PankapuLifeStealDisplay> m_lifeStealPool;

		/// <summary>
		/// Clears the sand-fall counter and the charging flag on top of the base reset.
		/// </summary>
		protected override void initializeVars()
		{
			base.initializeVars();
			m_sandFallCount = 0;
			m_isCharging = false;
		}

		/// <summary>
		/// Player is read from Actor after base.Awake has run. The hit tint is set to a dark red,
		/// the spawn and death effect components are cached, and the life-steal pool is built from
		/// LifeStealPrefab.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			Player = Actor as Player;
			HitTint = new Color(0.8f, 0f, 0f);
			m_spawnFX = _fxSpawnObject.GetComponent<SpawnFX>();
			m_deathFX = _fxDeathObject.GetComponent<DeathFX>();
            m_lifeStealPool = new MonoBehaviourPool<PankapuLifeStealDisplay>(LifeStealPrefab, 1);
		}

		/// <summary>
		/// Clears every inspector and cached reference and destroys the life-steal pool. The null
		/// check on the pool means a second call does not destroy it again.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			BraveryBody = null;
			BraverySwitch = null;
			ArdourBody = null;
			ArdourSwitch = null;
			FaithBody = null;
			FaithSwitch = null;
			JumpFX = null;
			DoubleJumpFX = null;
			LandingLeftFX = null;
			LandingRightFX = null;
			ActionPointsNeededFX = null;
			OrbLifeTakenFX = null;
			LutaniteFragmentGainFX = null;
			_fxDeathObject = null;
			m_deathFX = null;
			_fxSpawnObject = null;
			m_spawnFX = null;
			GuardFX = null;
			TeleportToLureFX = null;
			LifeStealPrefab = null;
			SandFallFX = null;
			NebulaSwitchFX = null;
			NebulaSwitchFXAdd = null;
			SuwataEquipFX = null;
			InyanEquipFX = null;
			TimakoEquipFX = null;
			UspewaEquipFX = null;
			ForbidBraveryFX = null;
			ForbidBraveryAmbient = null;
			ForbidArdourFX = null;
			ForbidArdourAmbient = null;
			ForbidFaithFX = null;
			ForbidFaithAmbient = null;

			Player = null;
            m_forbidAegisFxEnabled = null;
            m_forbidAegisAmbientEnabled = null;

            if (m_lifeStealPool != null)
            {
                m_lifeStealPool.Destroy();
                m_lifeStealPool = null;
            }
		}

		/// <summary>
		/// Block and Charge handlers are registered at Condition priority and all others at
		/// Display. Handlers that switch on args.Priority act only in the case for the priority
		/// they were registered with. OnDisable must remove each handler with the same event type,
		/// priority and delegate, or the removal will not match.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			EventDispatcher.Singleton.addEventHandler(EEventType.ActorHit, EventDispatcher.EPriority.Display, OnActorHitEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.ActorExternalForceZoneApply, EventDispatcher.EPriority.Display, onActorExternalForceZoneApplyEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Display, OnAegisChangeStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeApply, EventDispatcher.EPriority.Display, OnAegisChangeApplyEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AegisForbidStart, EventDispatcher.EPriority.Display, onAegisForbidStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AegisForbidEnd, EventDispatcher.EPriority.Display, onAegisForbidEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, OnAttackStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, OnAttackEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.BlockStart, EventDispatcher.EPriority.Condition, OnBlockStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.BlockEnd, EventDispatcher.EPriority.Condition, OnBlockEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.ChargeStart, EventDispatcher.EPriority.Condition, onChargeStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.ChargeEnd, EventDispatcher.EPriority.Condition, onChargeEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Display, OnDodgeStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.DodgeEnd, EventDispatcher.EPriority.Display, OnDodgeEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.FeatureChangeCancelled, EventDispatcher.EPriority.Display, OnFeatureChangeCancelledEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.FloatStart, EventDispatcher.EPriority.Display, OnFloatStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.FloatEnd, EventDispatcher.EPriority.Display, OnFloatEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.HealStart, EventDispatcher.EPriority.Display, OnHealStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.HealEnd, EventDispatcher.EPriority.Display, OnHealEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Display, onNebulaChangeEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponGrappleActorStart, EventDispatcher.EPriority.Display, OnWeaponGrappleActorStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponGrappleActorEnd, EventDispatcher.EPriority.Display, OnWeaponGrappleActorEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponGrappleTry, EventDispatcher.EPriority.Display, OnWeaponGrappleTryEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponDesactivation, EventDispatcher.EPriority.Display, onWeaponDesactivationEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Display, OnGroundChangeEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.JumpApply, EventDispatcher.EPriority.Display, OnJumpApplyEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Display, OnLifePointsChangeEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, OnWeaponHitEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.Loot, EventDispatcher.EPriority.Display, onLutaniteFragmentLootEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.MudjinCountChange, EventDispatcher.EPriority.Display, onMudjinsCountChangeEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.ActorHit, EventDispatcher.EPriority.Display, OnActorHitEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.ActorExternalForceZoneApply, EventDispatcher.EPriority.Display, onActorExternalForceZoneApplyEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Display, OnAegisChangeStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeApply, EventDispatcher.EPriority.Display, OnAegisChangeApplyEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AegisForbidStart, EventDispatcher.EPriority.Display, onAegisForbidStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AegisForbidEnd, EventDispatcher.EPriority.Display, onAegisForbidEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, OnAttackStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, OnAttackEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.BlockStart, EventDispatcher.EPriority.Condition, OnBlockStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.BlockEnd, EventDispatcher.EPriority.Condition, OnBlockEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.ChargeStart, EventDispatcher.EPriority.Condition, onChargeStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.ChargeEnd, EventDispatcher.EPriority.Condition, onChargeEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Display, OnDodgeStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.DodgeEnd, EventDispatcher.EPriority.Display, OnDodgeEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.FeatureChangeCancelled, EventDispatcher.EPriority.Display, OnFeatureChangeCancelledEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.FloatStart, EventDispatcher.EPriority.Display, OnFloatStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.FloatEnd, EventDispatcher.EPriority.Display, OnFloatEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.HealStart, EventDispatcher.EPriority.Display, OnHealStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.HealEnd, EventDispatcher.EPriority.Display, OnHealEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Display, onNebulaChangeEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponGrappleActorStart, EventDispatcher.EPriority.Display, OnWeaponGrappleActorStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponGrappleActorEnd, EventDispatcher.EPriority.Display, OnWeaponGrappleActorEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponGrappleTry, EventDispatcher.EPriority.Display, OnWeaponGrappleTryEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponDesactivation, EventDispatcher.EPriority.Display, onWeaponDesactivationEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Display, OnGroundChangeEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.JumpApply, EventDispatcher.EPriority.Display, OnJumpApplyEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Display, OnLifePointsChangeEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, OnWeaponHitEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.Loot, EventDispatcher.EPriority.Display, onLutaniteFragmentLootEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.MudjinCountChange, EventDispatcher.EPriority.Display, onMudjinsCountChangeEventHandler);
		}

		/// <summary>
		/// Every ForbidAegisAlternateTick seconds it hides the current warning and shows the next
		/// one, wrapping at the end of the list. Example with [Ardour, Faith] at index 1: once the
		/// timer passes 5, Faith is hidden, the index goes to 2, which equals Count, so it wraps to
		/// 0 and Ardour is shown. The timer is reset to 0 rather than reduced by the tick, so each
		/// turn lasts a little more than the tick.
		/// </summary>
		public override void Run()
		{
			base.Run();
			if( m_alternateForbidAegisTimerEnabled )
			{
				m_alternateForbidAegisTimer += Time.deltaTime;
				if( m_alternateForbidAegisTimer > ForbidAegisAlternateTick )
				{
					m_alternateForbidAegisTimer = 0f;
					m_forbidAegisFxEnabled[ m_alternateForbidAegisIndex ].SetActive( false );
					m_forbidAegisAmbientEnabled[ m_alternateForbidAegisIndex ].IsEnabled = false;
					m_alternateForbidAegisIndex++;
					if( m_alternateForbidAegisIndex == m_forbidAegisFxEnabled.Count )
					{
						m_alternateForbidAegisIndex = 0;
					}
					m_forbidAegisFxEnabled[ m_alternateForbidAegisIndex ].SetActive( true );
					m_forbidAegisAmbientEnabled[ m_alternateForbidAegisIndex ].IsEnabled = true;
				}
			}
		}

		/// <summary>
		/// While the player can wall jump, the wall-jump animation loops instead of the base
		/// choice.
		/// </summary>
		protected override void PlayAppropriateAnimationImpl()
		{
			if (Player.GetWallJumpEnabled())
			{
				PlayAnimation(WALL_JUMP_ANIMATION, true, 0f, 0f);
			}
			else
			{
				base.PlayAppropriateAnimationImpl();
			}
		}

		#region Spawn

        /// <summary>
        /// SetAegis runs first so that the skeleton for the current aegis is the one that appears.
        /// For Respawn and Teleport the mesh is hidden and one blocking increment is held until
        /// endSpawnImpl. SpawnFX then shows the body, plays the respawn animation and ends the
        /// spawn through its two one-shot handlers.
        /// </summary>
        protected override void startSpawnImpl(SpawnStartEvent e)
        {
            SetAegis(Player.CurrentAegis.AegisType);
            if (e.SpawnID == SPAWN_ID_RESPAWN || e.SpawnID == SPAWN_ID_TELEPORT)
            {
                BlockingAnimationCount++;
                Skeleton.GetComponent<MeshRenderer>().enabled = false;
                m_spawnFX.DisplayPankapu += OnSpawnDisplayPankapuEventHandler;
                m_spawnFX.FXEnd += OnSpawnFXEndEventHandler;
                m_spawnFX.gameObject.SetActive(true);
            }
            else if (e.SpawnID == SPAWN_ID_ITOPIA_TELEPORT)
            {
                TweenTint(Color.white, new Color(1f, 1f, 1f, 0f), 1f, EEasingType.Linear, 0f, false, EEasingType.Linear, 0f);
                // This handler removes itself on the first disable of the FX.
                TeleportToLureFX.Disabled += onItopiaTeleportDisabledEventHandler;
                TeleportToLureFX.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// It unsubscribes before calling EndSpawn. Otherwise a later Disabled on the shared
        /// animator, for example after a lure teleport, would end a spawn again.
        /// </summary>
        void onItopiaTeleportDisabledEventHandler(object sender, EventArgs e)
        {
            TeleportToLureFX.Disabled -= onItopiaTeleportDisabledEventHandler;
            Actor.EndSpawn();
        }

        /// <summary>
        /// Releases the increment taken in startSpawnImpl for the same two spawn IDs.
        /// </summary>
        protected override void endSpawnImpl(SpawnEndEvent e)
        {
            if (e.SpawnID == SPAWN_ID_RESPAWN || e.SpawnID == SPAWN_ID_TELEPORT)
            {
                BlockingAnimationCount--;
            }
        }

		/// <summary>
		/// One-shot: it shows the mesh again, plays the respawn animation once and then loops
		/// STATIC.
		/// </summary>
		void OnSpawnDisplayPankapuEventHandler(object sender, EventArgs args)
		{
			m_spawnFX.DisplayPankapu -= OnSpawnDisplayPankapuEventHandler;
			Skeleton.GetComponent<MeshRenderer>().enabled = true;
			PlayAnimations(new AnimationInfo[]{
				new AnimationInfo(RESPAWN, false, 0f, 0f),
				new AnimationInfo(STATIC, true, 0f, 0f)
			});
		}

		/// <summary>
		/// One-shot: ends the spawn when the spawn effect finishes.
		/// </summary>
		void OnSpawnFXEndEventHandler(object sender, EventArgs args)
		{
			m_spawnFX.FXEnd -= OnSpawnFXEndEventHandler;
			Actor.EndSpawn();
		}

		#endregion

		#region Despawn

		/// <summary>
		/// Teleport and death despawns share the death sequence.
		/// </summary>
		protected override void despawnStartImpl(DespawnStartEvent e)
		{
			if (e.DespawnID == DESPAWN_ID_TELEPORT || e.DespawnID == DESPAWN_ID_DEATH)
			{
				PlayDeath();
			}
			else if (e.DespawnID == DESPAWN_ID_TELEPORT_TO_LURE)
			{
				PlayTeleportToLure();
			}
			else if (e.DespawnID == DESPAWN_ID_ITOPIA_TELEPORT)
			{
				PlayItopiaTeleport();
			}
		}

		/// <summary>
		/// Holds a blocking increment and plays DEATH once. The death effect itself starts only
		/// when DEATH ends, in onAnimationEndEventHandler.
		/// </summary>
		private void PlayDeath()
		{
			BlockingAnimationCount++;
			PlayAnimation(DEATH, false, 0f, 0f);
		}

		/// <summary>
		/// One-shot: hides the mesh at the point the death effect requests.
		/// </summary>
		void OnDeathFXHidePankapuEventHandler(object sender, EventArgs args)
		{
			m_deathFX.HideBody -= OnDeathFXHidePankapuEventHandler;
			Skeleton.GetComponent<MeshRenderer>().enabled = false;
		}

		/// <summary>
		/// One-shot: ends the despawn when the death effect finishes.
		/// </summary>
		void OnDeathFXEndEventHandler(object sender, EventArgs args)
		{
			m_deathFX.FXEnd -= OnDeathFXEndEventHandler;
			Actor.EndDespawn();
		}

		/// <summary>
		/// Starts a tint tween and the lure animator. The first animator event from it ends the
		/// despawn.
		/// </summary>
		public void PlayTeleportToLure()
		{
			TweenTint(new Color(1f, 1f, 1f, 0f), Color.white, 0.05f, EEasingType.Linear, 0.2f, true, EEasingType.Linear, 0.5f);
			TeleportToLureFX.OnEvent += onTeleportToLureEvent;
			TeleportToLureFX.gameObject.SetActive(true);
		}

		/// <summary>
		/// One-shot: unsubscribes so that other uses of the shared animator do not end a despawn.
		/// </summary>
		void onTeleportToLureEvent(AnimatorController sender, AnimatorController.AnimatorEvent e)
		{
			TeleportToLureFX.OnEvent -= onTeleportToLureEvent;
			Actor.EndDespawn();
		}

		/// <summary>
		/// Same as PlayTeleportToLure, but it subscribes its own handler, and that handler also
		/// hides the mesh.
		/// </summary>
		public void PlayItopiaTeleport()
		{
			TweenTint(new Color(1f, 1f, 1f, 0f), Color.white, 0.05f, EEasingType.Linear, 0.2f, true, EEasingType.Linear, 0.5f);
			TeleportToLureFX.OnEvent += onItopiaTeleportEvent;
			TeleportToLureFX.gameObject.SetActive(true);
		}

		/// <summary>
		/// Hides the mesh, unsubscribes, then ends the despawn, all on the first animator event.
		/// </summary>
		void onItopiaTeleportEvent(AnimatorController sender, AnimatorController.AnimatorEvent e)
		{
			Skeleton.GetComponent<MeshRenderer>().enabled = false;
			TeleportToLureFX.OnEvent -= onItopiaTeleportEvent;
			Actor.EndDespawn();
		}
		#endregion

		#region Action Processing

		/// <summary>
		/// Shows a guard reaction only when the hit was blocked by this player, the other actor's
		/// hit damage is above 0, and no charge is in progress.
		/// </summary>
		void OnActorHitEventHandler(PankapuEventArgs args)
		{
			ActorHitEvent e = args.Event as ActorHitEvent;
			if (e.IsBlocked && e.BlockingActors.Contains(Player) && e.FindOtherActor(Player).ActorHitDamages > 0f && !m_isCharging)
			{
				GuardFX.gameObject.SetActive(true);
				PlayAnimations(m_blockHitAnimations);
			}
		}

		/// <summary>
		/// Counts nested zones, so emission stays on until the last zone is left. Example: entering
		/// two overlapping zones gives 2; leaving one gives 1 and emission stays on; leaving the
		/// other gives 0 and emission stops. Force zones that are not SandFallZone are ignored.
		/// </summary>
		void onActorExternalForceZoneApplyEventHandler(PankapuEventArgs args)
		{
			ActorExternalForceZoneApplyEvent e = args.Event as ActorExternalForceZoneApplyEvent;
			if (e.Target == Actor)
			{
				SandFallZone zone = e.Zone as SandFallZone;
				if (zone)
				{
					m_sandFallCount += (e.Applied ? 1 : -1);
					var em = SandFallFX.emission;
					em.enabled = m_sandFallCount > 0;
				}
			}
		}

		/// <summary>
		/// Activates the switch effect of the aegis being changed to. The body itself is swapped
		/// later, when AegisChangeApply arrives.
		/// </summary>
		void OnAegisChangeStartEventHandler(PankapuEventArgs args)
		{
			AegisChangeStartEvent e = args.Event as AegisChangeStartEvent;
			if (e.Target == Actor)
			{
				switch (e.AegisType)
				{
				case EAegisType.Ardour:
					ArdourSwitch.SetActive(true);
					break;
				case EAegisType.Bravery:
					BraverySwitch.SetActive(true);
					break;
				case EAegisType.Faith:
					FaithSwitch.SetActive(true);
					break;
				}
			}
		}

		void OnAegisChangeApplyEventHandler(PankapuEventArgs args)
		{
			AegisChangeApplyEvent e = args.Event as AegisChangeApplyEvent;
			if (e.Target == Actor)
			{
				SetAegis(e.AegisType);
			}
		}

        /// <summary>
        /// Adds each forbidden aegis at most once, checked through the effect list. When more than
        /// one warning is listed and cycling is off, cycling starts with the last listed warning
        /// visible and all the others hidden. Example: Ardour and Bravery in one event give
        /// [Ardour, Bravery] with index 1, so only Bravery shows.
        /// </summary>
        void onAegisForbidStartEventHandler(PankapuEventArgs args)
        {
            AegisForbidStartEvent e = args.Event as AegisForbidStartEvent;
            if (Actor.Equals(e.Target))
            {
                for (int i = 0; i < e.Aegises.Count; i++)
                {
                    EAegisType aegisType = e.Aegises[i];
                    switch (aegisType)
                    {
                        case EAegisType.Ardour:
						if( !m_forbidAegisFxEnabled.Contains( ForbidArdourFX ) )
                            {
                                ForbidArdourFX.SetActive(true);
                                ForbidArdourAmbient.IsEnabled = true;
                                m_forbidAegisFxEnabled.Add(ForbidArdourFX);
                                m_forbidAegisAmbientEnabled.Add(ForbidArdourAmbient);
                            }
                            break;
                        case EAegisType.Bravery:
						if( !m_forbidAegisFxEnabled.Contains( ForbidBraveryFX ) )
                            {
                                ForbidBraveryFX.SetActive(true);
                                ForbidBraveryAmbient.IsEnabled = true;
                                m_forbidAegisFxEnabled.Add(ForbidBraveryFX);
                                m_forbidAegisAmbientEnabled.Add(ForbidBraveryAmbient);
                            }
                            break;
                        case EAegisType.Faith:
						if( !m_forbidAegisFxEnabled.Contains( ForbidFaithFX ) )
                            {
                                ForbidFaithFX.SetActive(true);
                                ForbidFaithAmbient.IsEnabled = true;
                                m_forbidAegisFxEnabled.Add(ForbidFaithFX);
                                m_forbidAegisAmbientEnabled.Add(ForbidFaithAmbient);
                            }
                            break;
                    }
                }
                if (m_forbidAegisFxEnabled.Count > 1 && !m_alternateForbidAegisTimerEnabled)
                {
                    m_alternateForbidAegisTimerEnabled = true;
                    m_alternateForbidAegisTimer = 0f;
                    m_alternateForbidAegisIndex = m_forbidAegisFxEnabled.Count - 1;
                    for (int i = 0; i < m_forbidAegisFxEnabled.Count - 1; ++i)
                    {
                        m_forbidAegisFxEnabled[i].SetActive(false);
                        m_forbidAegisAmbientEnabled[i].IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Removes a warning only if Player.IsAegisForbidden says that aegis is no longer
        /// forbidden, since another source may still forbid it. List.Remove does nothing for
        /// entries that are absent.
        /// </summary>
        void onAegisForbidEndEventHandler(PankapuEventArgs args)
        {
            AegisForbidEndEvent e = args.Event as AegisForbidEndEvent;
            if (Actor.Equals(e.Target))
            {
                for (int i = 0; i < e.Aegises.Count; i++)
                {
                    EAegisType aegisType = e.Aegises[i];
                    if (!Player.IsAegisForbidden(aegisType))
                    {
                        switch (aegisType)
                        {
                            case EAegisType.Ardour:
                                ForbidArdourFX.SetActive(false);
                                ForbidArdourAmbient.IsEnabled = false;
                                m_forbidAegisFxEnabled.Remove(ForbidArdourFX);
                                m_forbidAegisAmbientEnabled.Remove(ForbidArdourAmbient);
                                break;
                            case EAegisType.Bravery:
                                ForbidBraveryFX.SetActive(false);
                                ForbidBraveryAmbient.IsEnabled = false;
                                m_forbidAegisFxEnabled.Remove(ForbidBraveryFX);
                                m_forbidAegisAmbientEnabled.Remove(ForbidBraveryAmbient);
                                break;
                            case EAegisType.Faith:
                                ForbidFaithFX.SetActive(false);
                                ForbidFaithAmbient.IsEnabled = false;
                                m_forbidAegisFxEnabled.Remove(ForbidFaithFX);
                                m_forbidAegisAmbientEnabled.Remove(ForbidFaithAmbient);
                                break;
                        }
                    }
                }
                // When the cycle stops with exactly one warning left, that warning is forced
                // visible, since the cycle may have hidden it. The index is wrapped to 0 after
                // removals while the cycle keeps running. It is reset when a new cycle starts at the addition step above.
                if (m_forbidAegisFxEnabled.Count <= 1 && m_alternateForbidAegisTimerEnabled)
                {
                    m_alternateForbidAegisTimerEnabled = false;
                    if (m_forbidAegisFxEnabled.Count == 1)
                    {
                        m_forbidAegisFxEnabled[0].SetActive(true);
                        m_forbidAegisAmbientEnabled[0].IsEnabled = true;
                    }
                }
                if (m_alternateForbidAegisTimerEnabled && m_alternateForbidAegisIndex >= m_forbidAegisFxEnabled.Count)
                {
                    m_alternateForbidAegisIndex = 0;
                }
            }
        }

		/// <summary>
		/// At Display priority, each recognized weapon of the current aegis takes one blocking
		/// increment, which OnAttackEndEventHandler releases. The base and base-air weapons go
		/// through PlayBaseAttack, which is given whether the air weapon is used. For the special
		/// weapon, Bravery with an Inyan-group nebula plays the startup and cycle pair. The
		/// equipped nebula is looked up by aegis and checked before its Group is read.
		/// </summary>
		void OnAttackStartEventHandler(PankapuEventArgs args)
		{
			AttackStartEvent e = args.Event as AttackStartEvent;
			if (e.Weapon.Owner == Actor)
			{
				switch (args.Priority)
				{
				case EventDispatcher.EPriority.Display:
					if (e.Weapon == Player.CurrentAegis.BaseWeapon || e.Weapon == Player.CurrentAegis.BaseAirWeapon)
					{
						BlockingAnimationCount++;
						PlayBaseAttack(e.AttackId, e.Combo, e.Weapon == Player.CurrentAegis.BaseAirWeapon);
					}
					else if (e.Weapon == Player.CurrentAegis.SpecialWeapon)
					{
						BlockingAnimationCount++;
						switch (Player.CurrentAegis.AegisType)
						{
						case EAegisType.Bravery:
                            NebulaData data = NebulaData.GetById(GameDataManager.Singleton.CurrentData.GetEquipedNebula(Player.CurrentAegis.AegisType));
                            if(data && data.Group == NebulaData.ENabulaGroup.Inyan)
                            {
                                PlayAnimations(m_braveryInyanAttackAnimations);
                            }
                            else
                            {
							    PlayAnimation(SPECIAL_ATTACK, false, 0f, 0f);
                            }
							break;
						case EAegisType.Ardour:
						case EAegisType.Faith:
						default:
							PlayAnimation(SPECIAL_ATTACK, false, 0f, 0f);
							break;
						}
					}
					else if (e.Weapon == Player.CurrentAegis.ChargedSpecialWeapon)
					{
						BlockingAnimationCount++;
						PlayAnimation(SPECIAL_ATTACK_CHARGE_RELEASE_ANIMATION, false, 0f, 0f);
					}
					else if (e.Weapon == Player.CurrentAegis.SpecialAirWeapon)
					{
						BlockingAnimationCount++;
						switch (Player.CurrentAegis.AegisType)
						{
						case EAegisType.Bravery:
							PlayAnimation(STOMP_ANIMATION, false, 0f, 0f);
							break;
						case EAegisType.Ardour:
						case EAegisType.Faith:
							PlayAnimation(SPECIAL_AIR_ATTACK_ANIMATION, false, 0f, 0f);
							break;
						default:
							break;
						}
					}
					break;
				default:
					break;
				}
			}
		}

		/// <summary>
		/// Releases one increment at Display priority for the same five weapons of the current
		/// aegis that OnAttackStartEventHandler recognizes.
		/// </summary>
		void OnAttackEndEventHandler(PankapuEventArgs args)
		{
			AttackEndEvent e = args.Event as AttackEndEvent;
			if (e.Weapon.Owner == Actor)
			{
				if (e.Weapon == Player.CurrentAegis.BaseWeapon ||
					e.Weapon == Player.CurrentAegis.BaseAirWeapon ||
					e.Weapon == Player.CurrentAegis.SpecialWeapon ||
					e.Weapon == Player.CurrentAegis.ChargedSpecialWeapon ||
					e.Weapon == Player.CurrentAegis.SpecialAirWeapon)
				{
					switch (args.Priority)
					{
					case EventDispatcher.EPriority.Display:
						BlockingAnimationCount--;
						break;
					default:
						break;
					}
				}
			}
		}

		/// <summary>
		/// Block is handled at Condition priority: it plays the block start once, then loops, and
		/// holds an increment until BlockEnd.
		/// </summary>
		void OnBlockStartEventHandler(PankapuEventArgs args)
		{
			BlockStartEvent e = args.Event as BlockStartEvent;
			if (e.Actor == Actor)
			{
				switch (args.Priority)
				{
				case EventDispatcher.EPriority.Condition:
					BlockingAnimationCount++;
					PlayAnimations(new AnimationInfo[]{
						new AnimationInfo(BLOCK_START, false, 0f, 0f),
						new AnimationInfo(BLOCK_LOOP, true, 0f, 0f)
					});
					break;
				default:
					break;
				}
			}
		}

		void OnBlockEndEventHandler(PankapuEventArgs args)
		{
			BlockEndEvent e = args.Event as BlockEndEvent;
			if (e.Actor == Actor)
			{
				switch (args.Priority)
				{
				case EventDispatcher.EPriority.Condition:
					BlockingAnimationCount--;
					break;
				default:
					break;
				}
			}
		}

        /// <summary>
        /// Sets the charging flag that OnActorHitEventHandler checks, loops the charge animation
        /// and holds an increment until ChargeEnd.
        /// </summary>
        void onChargeStartEventHandler(PankapuEventArgs args)
		{
			ChargeStartEvent e = args.Event as ChargeStartEvent;
			if (e.Target == Actor)
			{
				m_isCharging = true;
				PlayAnimation(CHARGE_ANIMATION, true, 0f, 0f);
				BlockingAnimationCount++;
			}
		}

		void onChargeEndEventHandler(PankapuEventArgs args)
		{
			ChargeEndEvent e = args.Event as ChargeEndEvent;
			if (e.Target == Actor)
			{
				m_isCharging = false;
				BlockingAnimationCount--;
			}
		}

		/// <summary>
		/// Stores the direction for onAnimationEvent. The end of the dodge animation calls
		/// Player.EndDodge, and the increment held here is released when DodgeEnd arrives.
		/// </summary>
		void OnDodgeStartEventHandler(PankapuEventArgs args)
		{
			DodgeStartEvent e = args.Event as DodgeStartEvent;
			if (e.Actor == Actor)
			{
				switch (args.Priority)
				{
				case EventDispatcher.EPriority.Display:
					BlockingAnimationCount++;
					m_dodgeForward = e.GoForward;
					PlayAnimation(m_dodgeForward ? DODGE_FORWARD : DODGE_BACKWARD, false, 0f, 0f);
					break;
				default:
					break;
				}
			}
		}

		void OnDodgeEndEventHandler(PankapuEventArgs args)
		{
			DodgeEndEvent e = args.Event as DodgeEndEvent;
			if (e.Actor == Actor)
			{
				switch (args.Priority)
				{
				case EventDispatcher.EPriority.Display:
					BlockingAnimationCount--;
					break;
				default:
					break;
				}
			}
		}

		/// <summary>
		/// Deactivating before activating restarts the effect even if it is still playing.
		/// </summary>
		void OnFeatureChangeCancelledEventHandler(PankapuEventArgs args)
		{
			FeatureChangeCancelledEvent e = args.Event as FeatureChangeCancelledEvent;
			if (Actor.Equals(e.Target) && e.Feature == EFeatureType.ActionPoints)
			{
				ActionPointsNeededFX.SetActive(false);
				ActionPointsNeededFX.SetActive(true);
			}
		}

		/// <summary>
		/// Loops the float animation and holds an increment until FloatEnd.
		/// </summary>
		void OnFloatStartEventHandler(PankapuEventArgs args)
		{
			FloatStartEvent e = args.Event as FloatStartEvent;
			if (e.Actor == Actor)
			{
				BlockingAnimationCount++;
				PlayAnimation(JUMP_FLOAT_ANIMATION, true, 0f, 0f);
			}
		}

		void OnFloatEndEventHandler(PankapuEventArgs args)
		{
			FloatEndEvent e = args.Event as FloatEndEvent;
			if (e.Actor == Actor)
			{
				BlockingAnimationCount--;
			}
		}

		/// <summary>
		/// Groups not listed in the switch leave the tint colour unchanged and activate no equip
		/// effect. A null new nebula uses the undefined colour.
		/// </summary>
		void onNebulaChangeEventHandler(PankapuEventArgs args)
		{
			NebulaChangeEvent e = args.Event as NebulaChangeEvent;
			NebulaSwitchFX.SetActive(true);
			if (e.NewNebula != null)
			{
				switch (e.NewNebula.Group)
				{
				case NebulaData.ENabulaGroup.Suwata:
					NebulaSwitchFXAdd.color = NebulaSwitchFXSuwata;
					SuwataEquipFX.gameObject.SetActive(true);
					break;
				case NebulaData.ENabulaGroup.Inyan:
					NebulaSwitchFXAdd.color = NebulaSwitchFXInyan;
					InyanEquipFX.gameObject.SetActive(true);
					break;
				case NebulaData.ENabulaGroup.Timako:
					NebulaSwitchFXAdd.color = NebulaSwitchFXTimako;
					TimakoEquipFX.gameObject.SetActive(true);
					break;
				case NebulaData.ENabulaGroup.Uspewa:
					NebulaSwitchFXAdd.color = NebulaSwitchFXUspewa;
					UspewaEquipFX.gameObject.SetActive(true);
					break;
				}
			}
			else
			{
				NebulaSwitchFXAdd.color = NebulaSwitchFXUndefined;
			}
		}

		/// <summary>
		/// A blocked grapple attempt on this player gives the same guard reaction as a blocked hit.
		/// </summary>
		void OnWeaponGrappleTryEventHandler(PankapuEventArgs args)
		{
			WeaponGrappleTryEvent e = args.Event as WeaponGrappleTryEvent;
			if (e.IsBlocked && e.Targets.Contains(Player))
			{
				GuardFX.gameObject.SetActive(true);
				PlayAnimations(m_blockHitAnimations);
			}
		}

		/// <summary>
		/// Loops the grappled animation and holds an increment until the grapple ends.
		/// </summary>
		void OnWeaponGrappleActorStartEventHandler(PankapuEventArgs args)
		{
			WeaponGrappleActorStartEvent e = args.Event as WeaponGrappleActorStartEvent;
			if (e.Target == Player)
			{
				BlockingAnimationCount++;
				PlayAnimation(GRAPPLED_ANIMATION, true, 0f, 0f);
			}
		}

		void OnWeaponGrappleActorEndEventHandler(PankapuEventArgs args)
		{
			WeaponGrappleActorEndEvent e = args.Event as WeaponGrappleActorEndEvent;
			if (e.Target == Player)
			{
				BlockingAnimationCount--;
			}
		}

		/// <summary>
		/// When the Inyan laser beam is deactivated while the player is alive, the recover
		/// animation ends the startup and cycle loop. The end of the recover animation then closes
		/// the special attack.
		/// </summary>
		void onWeaponDesactivationEventHandler(PankapuEventArgs args)
		{
			WeaponDesactivationEvent e = args.Event as WeaponDesactivationEvent;
			if (!Player.IsDead && e.Weapon.WeaponID == EWeaponID.BraveryInyanLaserBeam)
			{
				PlayAnimation(SPECIAL_ATTACK_INYAN_RECOVER_ANIMATION, false, 0f, 0f);
			}
		}

		/// <summary>
		/// Plays the heal startup once, then loops the heal, and holds an increment until HealEnd.
		/// </summary>
		void OnHealStartEventHandler(PankapuEventArgs args)
		{
			HealStartEvent e = args.Event as HealStartEvent;
			if (e.Source == Actor)
			{
				BlockingAnimationCount++;
				PlayAnimations(new AnimationInfo[]{
					new AnimationInfo("OK_heal_startup", false, 0f, 0f),
					new AnimationInfo("OK_heal_loop", true, 0f, 0f)
				});
			}
		}

		void OnHealEndEventHandler(PankapuEventArgs args)
		{
			HealEndEvent e = args.Event as HealEndEvent;
			if (e.Source == Actor)
			{
				BlockingAnimationCount--;
			}
		}

		#endregion

		#region Physics Processing

		/// <summary>
		/// Acts only on real landings of this actor: not on the spawn frame, and only while
		/// grounded. After a Bravery stomp, landing plays the stomp recover animation, and the end
		/// of that animation closes the air special attack.
		/// </summary>
		void OnGroundChangeEventHandler(PankapuEventArgs args)
		{
			GroundChangeEvent e = args.Event as GroundChangeEvent;
			if (!e.FromSpawnFrame && e.Target.Equals(Actor) && MovableActor.IsGrounded)
			{
				switch (Player.CurrentAegis.AegisType)
				{
				case EAegisType.Bravery:
					if (Player.CurrentAegis.SpecialAirWeapon.IsAttacking)
					{
						PlayAnimation(STOMP_RECOVER_ANIMATION, false, 0f, 0f);
					}
					break;
				default:
					break;
				}

				// The landing effect is chosen opposite to the facing: a right-facing landing
				// emits LandingLeftFX. Example: a fall of 2.5 emits one particle, while a fall of
				// exactly 2 emits none.
				if (e.FallDistance > 2f)
				{
					if (Actor.LookingToTheRight)
					{
						LandingLeftFX.Emit(1);
					}
					else
					{
						LandingRightFX.Emit(1);
					}
				}

				// Landing releases the double-jump increment if the rise animation has not already
				// released it.
				if (m_doubleJumpEnabled)
				{
					m_doubleJumpEnabled = false;
					BlockingAnimationCount--;
				}
			}
		}

		/// <summary>
		/// Only regular jumps at Display priority show effects. An air jump also holds an increment
		/// and plays the rise animation once.
		/// </summary>
		void OnJumpApplyEventHandler(PankapuEventArgs args)
		{
			JumpApplyEvent e = args.Event as JumpApplyEvent;
			if (e.Target == Actor)
			{
				switch (args.Priority)
				{
				case EventDispatcher.EPriority.Display:
					if (e.Reason == EJumpReason.Regular)
					{
						if (!e.AirJump)
						{
							JumpFX.gameObject.SetActive(true);
						}
						else
						{
							DoubleJumpFX.gameObject.SetActive(true);
							var main = DoubleJumpFX.main;
							// Start rotation is in radians: 0 when facing right, PI (half a turn)
							// when facing left, which mirrors the effect.
							main.startRotationY = LookingToTheRight ? 0f : Mathf.PI;
							m_doubleJumpEnabled = true;
							BlockingAnimationCount++;
							PlayAnimation(DOUBLE_JUMP_RISE_ANIMATION, false, 0f, 0f);
						}
					}
					break;
				default:
					break;
				}
			}
		}

		/// <summary>
		/// If this actor lost life, the main camera shakes by 0.05 on both axes for 0.05 seconds.
		/// If it gained life through loot, a checkpoint or a steal, the orb effect shows, 0.5
		/// seconds later for a checkpoint. If this actor stole life from another target, a pooled
		/// display is set up to go from the target to this actor.
		/// </summary>
		void OnLifePointsChangeEventHandler(PankapuEventArgs args)
		{
			LifePointsChangeEvent e = args.Event as LifePointsChangeEvent;
			if (e.Target.Equals(Actor))
			{
				if (e.Modifier < 0f)
				{
					CameraShakeAction action = ActionPool<CameraShakeAction>.GetAction();
					action.Target = GameManager.Singleton.MainCamera;
					action.Amount = new Vector2(0.05f, 0.05f);
					action.Duration = 0.05f;
					action.Start();
				}
				else
				{
					if (e.Reason == EFeatureChangeReason.Loot || e.Reason == EFeatureChangeReason.Checkpoint || e.Reason == EFeatureChangeReason.Steal)
					{
						if (e.Reason == EFeatureChangeReason.Checkpoint)
						{
							// Invoke finds the method by name, so this string must match
							// displayLifeTakenFX exactly if the method is renamed.
							Invoke("displayLifeTakenFX", 0.5f);
						}
						else
						{
							displayLifeTakenFX();
						}
					}
				}
			}
			else if (e.Reason == EFeatureChangeReason.Steal && e.Source != null && e.Source.Equals(Actor))
            {
                PankapuLifeStealDisplay display = m_lifeStealPool.GetObject();
                display.Position = e.Target.Position;
                display.Source = e.Target;
                Actor actor = e.Target as Actor;
                // extents.y is half the collider height, so both ends of the display sit that far
                // above each actor's position. Targets that are not an Actor get no offset.
                display.SourceOffset = actor ? new Vector3( 0f, actor.PositionColliderBounds.extents.y, 0f ) : Vector3.zero;
                display.Target = Actor;
                display.TargetOffset = new Vector3(0f, Actor.PositionColliderBounds.extents.y, 0f);
                display.LifeGain = e.StealGain;
                display.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Deactivating first makes the orb effect restart from the beginning if it is still
		/// active.
		/// </summary>
		void displayLifeTakenFX()
		{
			if (OrbLifeTakenFX.activeSelf)
			{
				OrbLifeTakenFX.SetActive(false);
			}
			OrbLifeTakenFX.SetActive(true);
		}

		/// <summary>
		/// This actor's unblocked hits on actors or hitable obstacles shake the camera. A blocked
		/// hit aimed at this actor shows the guard reaction. Both checks run independently of each
		/// other.
		/// </summary>
		void OnWeaponHitEventHandler(PankapuEventArgs args)
		{
			WeaponHitEvent e = args.Event as WeaponHitEvent;
			if (e.Weapon.Owner == Actor && !e.IsBlocked)
			{
				if (e.WeaponHitType == EWeaponHitType.Actor || e.WeaponHitType == EWeaponHitType.HitableObstacle)
				{
					GameManager.Singleton.MainCamera.ShakeShakeShake(new Vector2(0.05f, 0.05f), 0.05f, false, default(Vector2), EEasingType.Linear);
				}
			}
			if (e.Target == Actor && e.IsBlocked)
			{
				GuardFX.gameObject.SetActive(true);
				PlayAnimations(m_blockHitAnimations);
			}
		}

		/// <summary>
		/// Lutanite fragment loot and Nebula loot both show the gain effect. The argument is true
		/// only for Nebula.
		/// </summary>
		void onLutaniteFragmentLootEventHandler(PankapuEventArgs args)
		{
			LootEvent e = args.Event as LootEvent;
			if (e.Loot.LootType == ELootType.LutaniteFragment || e.Loot.LootType == ELootType.Nebula)
			{
                displayLutaniteFragmentGainFX(e.Loot.LootType == ELootType.Nebula);
			}
		}

		/// <summary>
		/// When the mudjin count is set with a positive modifier, the fragment effect shows on each
		/// multiple of 25 caught in the current chapter. Example: 50 shows the effect, 51 does not.
		/// </summary>
		void onMudjinsCountChangeEventHandler(PankapuEventArgs args)
		{
			MudjinCountChangeEvent e = args.Event as MudjinCountChangeEvent;
			if(e.Operation == EOperationType.Set)
			{
                if (e.Modifier > 0)
                {
                    if (GameDataManager.Singleton.CurrentData.ChaptersData.GetCaughtMudjinsCount(GameManager.Singleton.Chapter) % 25 == 0)
                    {
                        displayLutaniteFragmentGainFX();
                    }
                }
			}
		}

		/// <summary>
		/// The effect is detached from its parent before it plays. When the argument is false, the
		/// animator gets the fragment count reduced into the range 1 to 4: 9 fragments give 1, and
		/// 8 give 0, which becomes 4. When it is true, the "lutanite" bool is set instead, and this
		/// method never resets it.
		/// </summary>
		void displayLutaniteFragmentGainFX(bool lutanite = false)
		{
			LutaniteFragmentGainFX.transform.SetParent(null);
			LutaniteFragmentGainFX.gameObject.SetActive(true);

            if(!lutanite)
            {
                int count = GameDataManager.Singleton.CurrentData.GetLutaniteFragmentsCount() % 4;
			    if (count == 0)
			    {
				    count = 4;
			    }
                LutaniteFragmentGainFX.SetInteger("count", count);
            }
            else
            {
                LutaniteFragmentGainFX.SetBool("lutanite", true);
            }
		}

		/// <summary>
		/// A FootStomp stun loops the stun animation, holds an increment until endDizziness, and
		/// keeps the dizziness going past the end of the animation. Any stars already spawned are
		/// despawned first, so at most one set tracked by m_starsId follows the player, 2 units
		/// above it. Other reasons are handled by the base class.
		/// </summary>
		protected override void startDizziness(DizzinnessStartEvent e, out bool stopDizzinessAtAnimationEnd, out string animation)
		{
			if (e.Reason == EDizzinessReason.FootStomp)
			{
				stopDizzinessAtAnimationEnd = false;
				BlockingAnimationCount++;
				animation = STUN_ANIMATION;
				PlayAnimation(animation, true, 0f, 0f);
				if (m_starsId != -1)
				{
					ActorStunStarsManager.Singleton.Despawn(m_starsId);
				}
				m_starsId = ActorStunStarsManager.Singleton.Spawn(CachedTransform, Vector3.up * 2f, "Character", 9, "Character", 11, 1f);
			}
			else
			{
				base.startDizziness(e, out stopDizzinessAtAnimationEnd, out animation);
			}
		}

		/// <summary>
		/// For FootStomp it releases the stun increment, despawns the stars and marks them gone
		/// with -1.
		/// </summary>
		protected override void endDizziness(DizzinnessEndEvent e)
		{
			if (e.Reason == EDizzinessReason.FootStomp)
			{
				BlockingAnimationCount--;
				ActorStunStarsManager.Singleton.Despawn(m_starsId);
				m_starsId = -1;
			}
			else
			{
				base.endDizziness(e);
			}
		}

		#endregion

		#region Animation Events

		/// <summary>
		/// XOR picks the sign of the push. Facing right and dodging forward gives false, so the
		/// push is +6. Facing right and dodging backward gives -6, and facing left and dodging
		/// forward also gives -6. The push lasts 0.3 seconds with exponential easing.
		/// </summary>
		protected override void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
		{
			base.onAnimationEvent(trackEntry, e);
			if (e.Data.Name == ARDOUR_DODGE_MOVE_EVENT)
			{
				Behaviour.StartOverrideHorizontalMovement((LookingToTheRight ^ m_dodgeForward) ? -6f : 6f, 0.3f, false, EEasingType.ExponentialOut);
			}
		}

		/// <summary>
		/// The name of the animation that just ended decides which action to close: base attacks,
		/// the death sequence, the special attacks, the air special, the dodge and the double-jump
		/// hold.
		/// </summary>
		protected override void onAnimationEndEventHandler(TrackEntry trackEntry)
		{
			base.onAnimationEndEventHandler(trackEntry);
			string animationName = trackEntry.Animation.name;
			if (animationName.StartsWith(ATTACK_PREFIX))
			{
				if (Player.CurrentAegis.BaseWeapon != null && Player.CurrentAegis.BaseWeapon.IsAttacking) // Check if the skill has been aborted already
				{
					Player.EndBaseAttackById(GetBaseAttackId(false));
				}
			}
			if (animationName.StartsWith(ATTACK_AIR_PREFIX))
			{
				if (Player.CurrentAegis.BaseAirWeapon != null && Player.CurrentAegis.BaseAirWeapon.IsAttacking) // Check if the skill has been aborted already
				{
					Player.EndBaseAirAttackById(GetBaseAttackId(true));
				}
			}
			if (animationName == DEATH)
			{
				m_deathFX.HideBody += OnDeathFXHidePankapuEventHandler;
				m_deathFX.FXEnd += OnDeathFXEndEventHandler;
				m_deathFX.gameObject.SetActive(true);
			}
			if (animationName == SPECIAL_ATTACK_INYAN_RECOVER_ANIMATION)
			{
				Player.CurrentAegis.SpecialWeapon.EndAttack(false);
			}
			// For Bravery, the end of SPECIAL_ATTACK does not close the special weapon here.
			if(Player.CurrentAegis.AegisType != EAegisType.Bravery && animationName == SPECIAL_ATTACK)
			{
				Player.CurrentAegis.SpecialWeapon.EndAttack(false);
			}
			if (animationName == SPECIAL_ATTACK_CHARGE_RELEASE_ANIMATION)
			{
				Player.CurrentAegis.ChargedSpecialWeapon.EndAttack(false);
			}
			if (animationName == STOMP_RECOVER_ANIMATION || animationName == SPECIAL_AIR_ATTACK_ANIMATION)
			{
				Player.CurrentAegis.SpecialAirWeapon.EndAttack(false);
			}
			if (animationName == DODGE_FORWARD || animationName == DODGE_BACKWARD)
			{
				Player.EndDodge();
			}
			// The m_doubleJumpEnabled check releases the increment only if landing has not already
			// done so.
			if (animationName == DOUBLE_JUMP_RISE_ANIMATION && m_doubleJumpEnabled)
			{
				m_doubleJumpEnabled = false;
				BlockingAnimationCount--;
			}
		}

		#endregion

		#region Utilities

		/// <summary>
		/// It reads the animation and track time on track 0 of the old skeleton and resets that
		/// skeleton's alpha to 1, which clears any tint fade, before swapping bodies. An aegis type
		/// that is not listed leaves Skeleton unchanged.
		/// </summary>
		private void SetAegis(EAegisType aegisType)
		{
			string lastAnimation = null;
			float trackTime = 0f;
			if (Skeleton != null)
			{
				TrackEntry entry = Skeleton.state.GetCurrent(0);
				lastAnimation = entry.Animation.Name;
				trackTime = entry.TrackTime;
				Skeleton.Skeleton.a = 1f;
			}
			switch (aegisType)
			{
			case EAegisType.Bravery:
				Skeleton = BraveryBody;
				break;
			case EAegisType.Ardour:
				Skeleton = ArdourBody;
				break;
			case EAegisType.Faith:
				Skeleton = FaithBody;
				break;
			}
			m_doubleJumpEnabled = false;
			// If a hit reaction was playing, it continues on the new body from the same track
			// time, and the blocking count is kept. In every other case the count is reset to 0,
			// which drops any hold taken by the previous body.
			if (lastAnimation != null)
			{
				if (lastAnimation == HIT)
				{
					PlayAnimation(lastAnimation, false, trackTime, 0f);
				}
				else
				{
					BlockingAnimationCount = 0;
				}
			}
			else
			{
				BlockingAnimationCount = 0;
			}
		}

		#endregion
	}
}
