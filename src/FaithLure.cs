/*
 * Implements the Faith aegis lure: an actor summoned beside the player that takes over as enemy
 * target, copies the player's stats and gravity, and is leashed by distance. Initialize copies
 * life, resistance and damage from the player and current aegis, selects the player's gravity
 * type, registers as the GameManager's enemy target and the static Invoked lure, and arms the
 * Uspewa zone. Each Run despawns it beyond LinkMaxDistance, and each LateRun starts hit actions on
 * overlapping enemies. Despawn clears the target, fires the Timako blast on death and shuts the
 * Uspewa zone. Teleport accessors return a snapshot once SetTeleportInfo is called, otherwise live
 * values.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Pankapu
{
    public class FaithLure : MovableActor
    {
        #region [Variables]

        #region [Base]
        public LayerMask CharacterBodyHitMask;

        public LifePointsFeature LifePointsFeature { get; protected set; }
        public ResistancePointsFeature ResistancePointsFeature { get; protected set; }
        public DamagePointsFeature DamagePointsFeature { get; protected set; }

        /// <summary>
        /// Reused overlap buffer for LateRun. Physics2D.OverlapAreaNonAlloc fills at most its 10
        /// slots, so colliders beyond ten per query are not seen.
        /// </summary>
        private Collider2D[] m_collisionResults = new Collider2D[10];

        /// <summary>
        /// Equipped nebula group cached by Initialize. despawnStartImpl reads this cached value, so
        /// its branches match what was armed at spawn.
        /// </summary>
        private NebulaData.ENabulaGroup m_nebulaGroup;

        /// <summary>
        /// Indicate the max distance between this Lure and the player before the link between them is broken.
        /// </summary>
        public float LinkMaxDistance { get; set; }
        
        /// <summary>
        /// The lure that is currently invoked.
        /// </summary>
        public static FaithLure Invoked { get; private set; }
        #endregion

        #region [Suwata]
        /// <summary>
        /// Multiplies the player's resistance for every nebula group except Inyan, which uses
        /// InyanResistance instead.
        /// </summary>
        public float BaseResistance = 1;
        [Header("Suwata")]
        public float SuwataDamagesOnHit = 1;
        #endregion

        #region [Inyan]
        [Header("Inyan")]
        public float InyanResistance = 2;
        #endregion

        #region [Timako]
        [FormerlySerializedAs("Nebula3LethalZone")]
        public LethalZone TimakoLethalZone;

        [FormerlySerializedAs("Nebula3LethalZoneFX")]
        public GameObject TimakoLethalZoneFX;

        [Header("Timako")]
        [FormerlySerializedAs("Nebula3DamagesFactor")]
        public float TimakoDamagesFactor = 1;
        #endregion

        #region [Uspewa]
        [FormerlySerializedAs("Nebula4LethalZone")]
        public LethalZone UspewaLethalZone;

        [FormerlySerializedAs("Nebula4LethalZoneFX")]
        public GameObjectGeneratorV2[] UspewaLethalZoneFX;
        [FormerlySerializedAs("Nebula4AreaFX")]
        public GameObject UspewaAreaFX;

        [Header("Uspewa")]
        [FormerlySerializedAs("Nebula4DamagesTick")]
        public float UspewaDamagesTick = 0.5f;
        [FormerlySerializedAs("Nebula4DamagesFactor")]
        public float UswpewaDamagesFactor = 1;
        #endregion

        #endregion

        //--------------------------------------------------------------------------------------------------------------
        #region [Accessor]

        #region [Base data]
        public override EActorID ActorID
        { get { return EActorID.PankapuLure; } }

        /// <summary>
        /// Reported as a Player-type actor, while ActorID gives it its own PankapuLure id.
        /// </summary>
        public override EActorType ActorType
        { get { return EActorType.Player; } }
        #endregion

        #region [Teleport]
        /// <summary>
        /// Teleport snapshot, set by SetTeleportInfo and reset by Initialize. While it is set, the
        /// four teleport accessors return these stored values instead of the lure's current
        /// position, ground and gravity.
        /// </summary>
        private bool m_hasTeleportInfo;
        private GameObject m_teleportGround;
        private Vector3 m_teleportPosition;
        private Vector3 m_teleportGroundLocalPosition;
        private CircleCollider2D m_teleportCircleCollider;
        private Transform m_teleportCircleTransform;

        public Vector3 TeleportPosition
        {
            get
            {
                if (m_hasTeleportInfo) return m_teleportPosition;
                else return this.Position;
            }
        }

        public GameObject TeleportGround
        {
            get
            {
                if (m_hasTeleportInfo) return m_teleportGround;
                else return Ground;
            }
        }

        public Vector3 GroundLocalPosition
        {
            get
            {
                // The live path needs a non-null Ground and converts the lure's world position
                // into that ground's local space.
                if (m_hasTeleportInfo) return m_teleportGroundLocalPosition;
                else return Ground.transform.InverseTransformPoint(Position);
            }
        }

        public CircleCollider2D TeleportCircleCollider
        {
            get
            {
                if (m_hasTeleportInfo) return m_teleportCircleCollider;

                // Without a snapshot, the collider comes from the currently selected gravity
                // behaviour, and only when that is the Circle type. Any other type, or a movement
                // behaviour that is not gravity-based, gives null.
                GravityActorMovementBehaviour a = Behaviour as GravityActorMovementBehaviour;
                if (a && a.GravityBehaviourSelector.SelectedBehaviour.BehaviourType == AbstractGravityBehaviour.EGravityBehaviourType.Circle)
                {
                    CircleGravityBehaviour b = a.GravityBehaviourSelector.SelectedBehaviour as CircleGravityBehaviour;
                    return b.CircleCollider;
                }
                return null;
            }
        }

        public Transform TeleportCircleTransform
        {
            get
            {
                if (m_hasTeleportInfo) return m_teleportCircleTransform;

                // Same lookup as TeleportCircleCollider, returning the circle's transform instead
                // of its collider.
                GravityActorMovementBehaviour a = Behaviour as GravityActorMovementBehaviour;
                if (a && a.GravityBehaviourSelector.SelectedBehaviour.BehaviourType == AbstractGravityBehaviour.EGravityBehaviourType.Circle)
                {
                    CircleGravityBehaviour b = a.GravityBehaviourSelector.SelectedBehaviour as CircleGravityBehaviour;
                    return b.CircleColliderTransform;
                }
                return null;
            }
        }

        public void SetTeleportInfo(Vector3 position, GameObject ground, CircleCollider2D circleCollider, Transform circleTransform)
        {
            m_hasTeleportInfo = true;
            m_teleportPosition = position;
            m_teleportGround = ground;
            // The local position is computed now, against the ground's current pose; with no
            // ground, the world position is stored unchanged. For example, an unrotated, unscaled
            // ground at (10,0,0) and position (12,3,0) store (2,3,0).
            m_teleportGroundLocalPosition = ground ? ground.transform.InverseTransformPoint(position) : position;
            m_teleportCircleCollider = circleCollider;
            m_teleportCircleTransform = circleTransform;
        }
        #endregion
        #endregion

        //--------------------------------------------------------------------------------------------------------------
        #region [State]
        public override bool IsDead
        {
            get
            {
                // Zero or negative life counts as dead. Life's minimum is int.MinValue, so the
                // value can drop below zero.
                return LifePointsFeature.Value <= 0;
            }
        }
        #endregion

        //--------------------------------------------------------------------------------------------------------------
        #region [Methods]

        #region [Initialization]
        protected override void Awake()
        {
            base.Awake();

            LifePointsFeature = new LifePointsFeature(this);
            LifePointsFeature.Unit = 25;
            ResistancePointsFeature = new ResistancePointsFeature(this, this);
            DamagePointsFeature = new DamagePointsFeature(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Clears the static slot unconditionally, unlike clearEnemyTarget, which clears it
            // only while it still points at this lure.
            Invoked = null;

            LifePointsFeature.Uninitialize();
            LifePointsFeature = null;
            ResistancePointsFeature.Uninitialize();
            ResistancePointsFeature = null;
            DamagePointsFeature.Uninitialize();
            DamagePointsFeature = null;

            TimakoLethalZone = null;
            TimakoLethalZoneFX = null;
            m_collisionResults = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Condition priority is used in both add and remove, so the pair matches.
            EventDispatcher.Singleton.addEventHandler(EEventType.CutSceneStart, EventDispatcher.EPriority.Condition, onCutsceneStart);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.CutSceneStart, EventDispatcher.EPriority.Condition, onCutsceneStart);
            // Disabling also releases the enemy-target and Invoked slots if they still hold this
            // lure.
            clearEnemyTarget();
        }

        protected override void Initialize()
        {
            // Discards any snapshot from a previous despawn, so the teleport accessors return live
            // values for this spawn.
            m_hasTeleportInfo = false;

            NebulaData nebula = NebulaData.GetById(GameDataManager.Singleton.CurrentData.GetEquipedNebula(Pankapu.EAegisType.Faith));
            // The group is Undefined when no nebula resolves for the equipped Faith id.
            m_nebulaGroup = nebula ? nebula.Group : NebulaData.ENabulaGroup.Undefined;

            // Life starts full, at the player's maximum life, which is also its cap.
            LifePointsFeature.Initialize(Player.Singleton.LifePointsFeature.MaxValue, int.MinValue, Player.Singleton.LifePointsFeature.MaxValue);
            // Resistance is the current aegis's resistance times the group factor, rounded. With
            // resistance 3, Inyan (factor 2) gives 6, and any other group (factor 1) gives 3.
            ResistancePointsFeature.Initialize(Mathf.RoundToInt(Player.Singleton.CurrentAegis.ResistancePointsFeature.Value * (nebula && nebula.Group == NebulaData.ENabulaGroup.Inyan ? InyanResistance : BaseResistance)), int.MinValue, int.MaxValue);
            DamagePointsFeature.Initialize(Player.Singleton.CurrentAegis.DamagePointsFeature.Value, int.MinValue, int.MaxValue);

            GravityActorMovementBehaviour playerBehaviour = Player.Singleton.Behaviour as GravityActorMovementBehaviour;
            GravityActorMovementBehaviour behaviour = Behaviour as GravityActorMovementBehaviour;

            // Only Circle gravity needs extra data. The lure copies the player's circle collider
            // and transform onto its own CircleGravityBehaviour before the gravity type below is
            // selected.
            if (playerBehaviour.GravityBehaviour.BehaviourType == AbstractGravityBehaviour.EGravityBehaviourType.Circle)
            {
                CircleGravityBehaviour pGravity = playerBehaviour.GravityBehaviour as CircleGravityBehaviour;
                CircleGravityBehaviour gravity = GetComponent<CircleGravityBehaviour>();
                gravity.CircleCollider = pGravity.CircleCollider;
                gravity.CircleColliderTransform = pGravity.CircleColliderTransform;
            }

            behaviour.GravityBehaviourSelector.SelectBehaviour(playerBehaviour.GravityBehaviour.BehaviourType);

            // Registers as the global enemy target and as the static Invoked lure. A later lure
            // overwrites both, and clearEnemyTarget clears them only while they still point at
            // this one.
            InSceneSingleton<GameManager>.Singleton.EnemyTarget = this;
            Invoked = this;

            if (m_nebulaGroup == NebulaData.ENabulaGroup.Uspewa)
            {
                // Uspewa makes the lure a damage zone for as long as it lives. Each hit deals the
                // lure's damage times the factor, at UspewaDamagesTick intervals, and every FX
                // generator is enabled. despawnStartImpl turns all of it off.
                UspewaLethalZone.DamagesPerHit = Mathf.RoundToInt(DamagePointsFeature.Value * UswpewaDamagesFactor);
                UspewaLethalZone.HitDelay = UspewaDamagesTick;
                UspewaLethalZone.enabled = true;
                for (int i = 0; i < UspewaLethalZoneFX.Length; ++i)
                    UspewaLethalZoneFX[i].enabled = true;
                UspewaAreaFX.SetActive(true);
            }

            // Contact damage is nonzero only for Suwata. For example, aegis damage 4 with
            // SuwataDamagesOnHit 1 gives 4; every other group multiplies by 0.
            ActorHitDamages = Mathf.RoundToInt(Player.Singleton.CurrentAegis.DamagePointsFeature.Value * (m_nebulaGroup == NebulaData.ENabulaGroup.Suwata ? SuwataDamagesOnHit : 0));
        }

        public override void Run()
        {
            base.Run();

            if (IsInGame)
            {
                // Leash check on every Run while in game. A distance strictly greater than
                // LinkMaxDistance despawns the lure with the Death id; an equal distance keeps it.
                float distance = Vector3.Distance(Position, Player.Singleton.Position);
                if (distance > LinkMaxDistance)
                {
                    StartDespawn("Death");
                }
            }
        }

        public override bool HasLateRun { get { return true; } }

        public override void LateRun()
        {
            base.LateRun();

            if (IsInGame)
            {
                ActorCollider collider;

                for (int i = 0; i < BodyHitColliders.Length; ++i)
                {
                    collider = BodyHitColliders[i];

                    // Queries each body collider's axis-aligned bounds against the hit mask.
                    // TryGetActorCollider below overwrites the collider variable, but these bounds
                    // were already read, and the next outer iteration reloads it.
                    int count = Physics2D.OverlapAreaNonAlloc(collider.Bounds.min, collider.Bounds.max, m_collisionResults, CharacterBodyHitMask.value);
                    for (int j = 0; j < count; ++j)
                    {
                        Collider2D col = m_collisionResults[j];
                        // Skips colliders on the lure's own object and accepts only body-hit
                        // colliders of in-game enemies. An enemy matched several times, through
                        // several overlapping colliders, starts one action per match.
                        if (col.gameObject != gameObject && Helper.ColliderUtils.TryGetActorCollider(col, ActorCollider.EType.BodyHit, out collider)
                            && collider.Actor.ActorType == Pankapu.EActorType.Enemy && collider.Actor.IsInGame)
                        {
                            // Pooled hit action that receives the lure first and the enemy second.
                            var action = ActionPool<ActorHitAction>.GetAction();
                            action.Actors.Add(this);
                            action.Actors.Add(collider.Actor);

                            action.Start();
                        }
                    }
                }
            }
        }

        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            base.despawnStartImpl(e);

            // The lure stops being the enemy target as soon as despawn begins, not when it
            // finishes.
            clearEnemyTarget();

            // uninitialize followers before
            LifePointsFeature.Uninitialize();
            ResistancePointsFeature.Uninitialize();
            DamagePointsFeature.Uninitialize();

            // then checking nebula behaviors
            if (m_nebulaGroup == NebulaData.ENabulaGroup.Timako && IsDead)
            {
                // Runs only when IsDead, meaning life is at zero or below; despawns with life left
                // skip it. The zone is enabled and disabled within this call, its FX is shown, and
                // a 0.25 s camera shake of (1,1) starts on the main camera.
                TimakoLethalZone.DamagesPerHit = Mathf.RoundToInt(DamagePointsFeature.Value * TimakoDamagesFactor);
                TimakoLethalZone.enabled = true;
                TimakoLethalZoneFX.SetActive(true);
                TimakoLethalZone.enabled = false;

                var action = ActionPool<CameraShakeAction>.GetAction();
                action.Target = InSceneSingleton<GameManager>.Singleton.MainCamera;
                action.Amount = new Vector2(1, 1);
                action.Duration = 0.25f;
                action.Start();
            }

            if (m_nebulaGroup == NebulaData.ENabulaGroup.Uspewa)
            {
                // Undoes the Uspewa zone armed in Initialize, whatever the despawn reason.
                UspewaLethalZone.enabled = false;
                for (int i = 0; i < UspewaLethalZoneFX.Length; ++i)
                    UspewaLethalZoneFX[i].enabled = false;
                UspewaAreaFX.SetActive(false);
            }
        }
        #endregion

        #region [Misc]
        private void clearEnemyTarget()
        {
            // Compares first, so one lure's teardown does not wipe a newer lure's registration.
            if (Invoked == this)
                Invoked = null;

            // Unity's bool check guards against a missing or destroyed GameManager before its
            // target is read.
            if (InSceneSingleton<GameManager>.Singleton && InSceneSingleton<GameManager>.Singleton.EnemyTarget == this)
                InSceneSingleton<GameManager>.Singleton.EnemyTarget = null;
        }

        private void onCutsceneStart(PankapuEventArgs args)
        {
            // A lure that is still spawning is ended first; then a lure that is in game is
            // despawned with the Death id.
            if (IsSpawning)
                EndSpawn();

            if (IsInGame)
                StartDespawn("Death");
        }
        #endregion

        #endregion
    }
}
