/*
 * Runs the player character of the shoot-'em-up: it places itself at a checkpoint, keeps its life
 * and action points, and switches between the Bravery and Faith aegises. Awake builds the features
 * and the single reusable aegis-change action. OnEnable subscribes handlers to the shared
 * EventDispatcher, and those handlers veto aegis changes, count forbidden aegises, absorb
 * projectiles and start post-hit invulnerability. LateRun checks body colliders each frame for
 * enemy contact and crushing obstacles. Time-trial mode also moves the timer and shows text
 * overlays on hits taken and hits dealt. A death despawn ends the level.
 */
using System.Collections.Generic;

using UnityEngine;

using Pankapu.Helper;

namespace Pankapu
{
    public class SpaceChii : MovableActor, IMainCharacter
    {
        [Header("Weapons")]
        public SpaceChiiWeapon Weapon;
        public SpaceChiiSpecialWeapon SpecialWeapon;

        [Header("Collisions")]
        public LayerMask CharacterBodyHit;
        public LayerMask Obstacle;

        [Header("FXs")]
        public Transform AbsorbFXContainer;
        public SkeletonAnimationAutoDisable AbsorbFX;

        public float InvulnerabilityAfterHitDuration = 1.0f;
        public int ActionPointGain = 25;

        public ActorAnimator Animator;

        [Header("Time Trial")]
        public float WeaponHitGain = 0.2f;
        public float HurtLoss = 2.0f;
        /// <summary>
        /// Prebuilt overlay text, e.g. "-0.2'" for WeaponHitGain 0.2; it is built once in Awake, so
        /// later changes to WeaponHitGain do not change it.
        /// </summary>
        private string m_weaponHitGain;
        /// <summary>
        /// Prebuilt overlay text, e.g. "+2'" for HurtLoss 2; it is built once in Awake like
        /// m_weaponHitGain.
        /// </summary>
        private string m_hurtLoss;

        /// <summary>
        /// Animation names given to the absorb FX, chosen by the current aegis.
        /// </summary>
        private const string ABSORBSION_RED = "Red";
        private const string ABSORBSION_BLUE = "Blue";

        private MonoBehaviourPool<SkeletonAnimationAutoDisable> m_absbordFxPool;

        private AegisChangeAction m_aegisChangeAction;

        /// <summary>
        /// Union of CharacterBodyHit and Obstacle, used as the overlap filter in LateRun.
        /// </summary>
        private LayerMask m_allCollision;

        /// <summary>
        /// Reference count per aegis, so overlapping forbid periods from several sources stack and
        /// an aegis stays forbidden until every start has been matched by an end.
        /// </summary>
        private Dictionary<EAegisType, int> m_forbiddenAegises = new Dictionary<EAegisType, int>();

        /// <summary>
        /// Fixed buffer for the non-allocating overlap query; each query fills at most 10 colliders
        /// and skips the rest.
        /// </summary>
        private Collider2D[] m_collisionResults = new Collider2D[10];

        /// <summary>
        /// Records whether the WeaponHit handler was added, so OnDisable removes exactly what
        /// OnEnable added even if TimeTrialEnabled changed in between.
        /// </summary>
        private bool m_hasWeaponHitListener;

        private TextOverlayManager m_textOverlayManager;

        public override EActorID ActorID { get { return EActorID.SpaceChii; } }
        public override EActorType ActorType { get { return EActorType.Player; } }

        public EAegisType CurrentAegisType { get; private set; }

        public ActionPointsFeature ActionPointsFeature { get; protected set; }
        public bool HasActionPoints { get { return true; } }
        public int CurrentActionPoints { get { return ActionPointsFeature.Value; } }
        public int TotalActionPoints { get { return ActionPointsFeature.MaxValue; } }

        public LifePointsFeature LifePointsFeature { get; protected set; }
        public bool HasLifePoints { get { return true; } }
        public int CurrentLifePoints { get { return LifePointsFeature.Value; } }
        public int TotalLifePoints { get { return LifePointsFeature.MaxValue; } }

        private void addForbiddenAegis(EAegisType aegisType)
        {
            if (!m_forbiddenAegises.ContainsKey(aegisType))
            {
                m_forbiddenAegises.Add(aegisType, 1);
            }
            else
            {
                m_forbiddenAegises[aegisType]++;
            }
        }

        /// <summary>
        /// Does not go below zero, and entries are never removed, so an end without a matching
        /// start does nothing.
        /// </summary>
        private void removeForbiddenAegis(EAegisType aegisType)
        {
            if (m_forbiddenAegises.ContainsKey(aegisType) && m_forbiddenAegises[aegisType] > 0)
            {
                m_forbiddenAegises[aegisType]--;
            }
        }

        /// <summary>
        /// An aegis that never had a forbid, or whose count is back at 0, reads as allowed.
        /// </summary>
        public bool IsAegisForbidden(EAegisType aegisType)
        {
            if (m_forbiddenAegises.ContainsKey(aegisType))
            {
                return m_forbiddenAegises[aegisType] > 0;
            }
            return false;
        }

        /// <summary>
        /// Zero or below counts as dead, because Initialize sets no lower bound on life points.
        /// </summary>
        public override bool IsDead { get { return LifePointsFeature.Value <= 0; } }

        protected override void Awake()
        {
            base.Awake();

            // Uses a bitwise OR of the layer masks, e.g. layers 8 and 9 give bits 256 and 512,
            // mask 768.
            m_allCollision = CharacterBodyHit | Obstacle;

            // Registers this instance as the game's main character while the scene is loading.
            InSceneSingleton<GameManager>.Singleton.MainCharacter = this;

            m_absbordFxPool = new MonoBehaviourPool<SkeletonAnimationAutoDisable>(AbsorbFX, 1, true, AbsorbFXContainer);

            ActionPointsFeature = new ActionPointsFeature(this);
            
            LifePointsFeature = new LifePointsFeature(this);
            LifePointsFeature.Unit = 25;

            // A single action instance serves every aegis switch; SelectAegis reuses it and only
            // restarts it while it is running when the switch is forced.
            m_aegisChangeAction = new AegisChangeAction();
            m_aegisChangeAction.Target = this;
            m_aegisChangeAction.Duration = 0.35f;
            m_aegisChangeAction.ApplyAt = 0.1f;

            InvulnerabilityToDizziness = true;

            m_weaponHitGain = "-" + WeaponHitGain.ToString() + "'";
            m_hurtLoss = "+" + HurtLoss.ToString() + "'";
        }

        /// <summary>
        /// Moves the character to the checkpoint whose Index matches the GameManager entry point,
        /// or to the checkpoint marked Default when none matches.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            // set position
            Checkpoint checkpoint = null;
            Checkpoint defaultCheckpoint = null;
            Checkpoint[] checkpoints = FindObjectsOfType<Checkpoint>();
            // If several checkpoints match or several are marked Default, the last one found wins.
            for (int i = 0; i < checkpoints.Length; i++)
            {
                if (checkpoints[i].Index == InSceneSingleton<GameManager>.Singleton.EntryPoint)
                {
                    checkpoint = checkpoints[i];
                }

                if (checkpoints[i].Default)
                {
                    defaultCheckpoint = checkpoints[i];
                }
            }

            if (checkpoint == null)
            {
                checkpoint = defaultCheckpoint;
            }

            Position = checkpoint.Position;
        }

        /// <summary>
        /// Tears down the FX pool and both features and drops references, so nothing pooled or
        /// subscribed stays tied to this destroyed object.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            Weapon = null;
            SpecialWeapon = null;

            AbsorbFXContainer = null;
            AbsorbFX = null;

            Animator = null;

            if (m_absbordFxPool != null)
            {
                m_absbordFxPool.Destroy();
                m_absbordFxPool = null;
            }

            if (LifePointsFeature != null)
            {
                LifePointsFeature.Uninitialize();
                LifePointsFeature = null;
            }

            if (ActionPointsFeature != null)
            {
                ActionPointsFeature.Uninitialize();
                ActionPointsFeature = null;
            }

            m_aegisChangeAction = null;
            m_collisionResults = null;
        }

        /// <summary>
        /// Looks up the overlay manager in the scene on first use and caches it for later calls.
        /// </summary>
        public TextOverlayManager TextOverlayManager
        {
            get
            {
                if (m_textOverlayManager == null)
                {
                    m_textOverlayManager = FindObjectOfType<TextOverlayManager>();
                }
                return m_textOverlayManager;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Indicator, onAegisChangeStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeApply, EventDispatcher.EPriority.Indicator, onAegisChangeApplyEventHandler);

            EventDispatcher.Singleton.addEventHandler(EEventType.AegisForbidStart, EventDispatcher.EPriority.Indicator, onAegisForbidStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AegisForbidEnd, EventDispatcher.EPriority.Indicator, onAegisForbidEndEventHandler);

            EventDispatcher.Singleton.addEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Condition, onSpawnEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.DespawnEnd, EventDispatcher.EPriority.Condition, onDespawnEndEventHandler);

            // One handler is registered at two priorities, and it branches on args.Priority:
            // Validator absorbs matching projectiles, and Condition applies invulnerability after
            // a hit.
            EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Validator, onLifePointsChangeEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, onLifePointsChangeEventHandler);

            if (GameManager.TimeTrialEnabled)
            {
                m_hasWeaponHitListener = true;
                EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, onWeaponHitEventHandler);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Indicator, onAegisChangeStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeApply, EventDispatcher.EPriority.Indicator, onAegisChangeApplyEventHandler);

            EventDispatcher.Singleton.removeEventHandler(EEventType.AegisForbidStart, EventDispatcher.EPriority.Indicator, onAegisForbidStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AegisForbidEnd, EventDispatcher.EPriority.Indicator, onAegisForbidEndEventHandler);

            EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Condition, onSpawnEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnEnd, EventDispatcher.EPriority.Condition, onDespawnEndEventHandler);

            EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Validator, onLifePointsChangeEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, onLifePointsChangeEventHandler);

            if (m_hasWeaponHitListener)
            {
                m_hasWeaponHitListener = false;
                EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, onWeaponHitEventHandler);
            }
        }

        public override bool HasLateRun { get { return true; } }
        /// <summary>
        /// Each frame, while in game, overlaps each body-hit collider's bounds against the combined
        /// mask. An enemy body gives an actor-hit action between this character and the enemy. Any
        /// other collider on an Obstacle layer sets life points to 0 with reason Crushed.
        /// </summary>
        public override void LateRun()
        {
            base.LateRun();

            if (IsInGame)
            {
                ActorCollider actorCollider;
                for (int i = 0; i < BodyHitColliders.Length; i++)
                {
                    actorCollider = BodyHitColliders[i];
                    int collisionCount = Physics2D.OverlapAreaNonAlloc(actorCollider.Bounds.min, actorCollider.Bounds.max, m_collisionResults, m_allCollision);

                    // exclude self
                    Collider2D col;
                    for (int j = 0; j < collisionCount; ++j)
                    {
                        col = m_collisionResults[j];
                        // The query also returns this character's own colliders, so those are
                        // skipped.
                        if (col.gameObject != gameObject)
                        {
                            // The enemy test comes first, so an enemy body on an Obstacle layer
                            // counts as a hit and not as crushing. The out parameter reuses
                            // actorCollider, but that is safe because the outer bounds were
                            // already read.
                            if (col.TryGetActorCollider(ActorCollider.EType.BodyHit, out actorCollider) && actorCollider.Actor.ActorType == EActorType.Enemy && actorCollider.Actor.IsInGame)
                            {
                                ActorHitAction actorHitInteraction = ActionPool<ActorHitAction>.GetAction();
                                actorHitInteraction.Actors.Add(this);
                                actorHitInteraction.Actors.Add(actorCollider.Actor);
                                actorHitInteraction.Start();
                            }
                            else if ((Obstacle.value & 1 << col.gameObject.layer) > 0)
                            {
                                FeatureChangeAction featureChangeAction = ActionPool<FeatureChangeAction>.GetAction();
                                featureChangeAction.Target = this;
                                featureChangeAction.Reason = EFeatureChangeReason.Crushed;
                                featureChangeAction.FeatureType = EFeatureType.LifePoints;
                                featureChangeAction.Operation = EOperationType.Set;
                                featureChangeAction.BaseModifier = 0.0f;
                                featureChangeAction.Start();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Always resets the aegis to Bravery. Only when life points are 0 or below, on first start
        /// or after death, does it reload points and the saved aegis from game data. Lives keep
        /// their points and Bravery otherwise.
        /// </summary>
        protected override void Initialize()
        {
            CurrentAegisType = EAegisType.Bravery;

            if (LifePointsFeature.Value <= 0)
            {
                // Time trial always starts in Bravery, and any saved aegis other than Faith also
                // maps to Bravery.
                EAegisType selectedType = GameManager.TimeTrialEnabled ? EAegisType.Bravery : GameDataManager.Singleton.CurrentData.SelectedAegis;
                int lifePoints = GameDataManager.Singleton.CurrentData.MaxLifePoints;
                int actionPoints = GameDataManager.Singleton.CurrentData.MaxActionPoints;

                CurrentAegisType = selectedType == EAegisType.Faith ? EAegisType.Faith : EAegisType.Bravery;

                // The lower bound int.MinValue lets damage push life below zero, which IsDead
                // still treats as dead.
                LifePointsFeature.Initialize(GameDataManager.Singleton.CurrentData.LifePoints, int.MinValue, lifePoints);
                ActionPointsFeature.Initialize(GameDataManager.Singleton.CurrentData.ActionPoints, 0, actionPoints);
            }
        }

        public void SelectNextAegis(bool forced = false)
        {
            SwitchAegis();
        }

        public void SelectPreviousAegis(bool forced = false)
        {
            SwitchAegis();
        }

        public void SwitchAegis()
        {
            SelectAegis(CurrentAegisType == EAegisType.Bravery ? EAegisType.Faith : EAegisType.Bravery);
        }

        /// <summary>
        /// Returns false if a change is running and the switch is not forced. A forced call stops
        /// the running change and starts a new one. The result reports IsRunning after Start
        /// instead of assuming success.
        /// </summary>
        public bool SelectAegis(EAegisType aegisType, bool forced = false)
        {
            bool result = !m_aegisChangeAction.IsRunning;

            if (!result && forced)
            {
                m_aegisChangeAction.Stop();
                result = true;
            }

            if (result)
            {
                m_aegisChangeAction.IsForced = forced;
                m_aegisChangeAction.PreviousAegisType = CurrentAegisType;
                m_aegisChangeAction.AegisType = aegisType;
                m_aegisChangeAction.Start();
                result = m_aegisChangeAction.IsRunning;
            }

            return result;
        }

        private void onAegisChangeStartEventHandler(PankapuEventArgs args)
        {
            AegisChangeStartEvent eventData = (AegisChangeStartEvent)args.Event;
            if (eventData.Target == this)
            {
                // Each check only ever sets IsCancelled, so any failing check vetoes the change
                // and none of them clears a veto. The vetoed cases are a None target, the same
                // aegis as now, being dizzy without force, or being out of game.
                if (eventData.AegisType == EAegisType.None || eventData.AegisType == CurrentAegisType)
                {
                    eventData.IsCancelled = true;
                }

                if (IsDizzy && !eventData.IsForced)
                {
                    eventData.IsCancelled = true;
                }

                if (!IsInGame)
                {
                    eventData.IsCancelled = true;
                }
            }
        }

        private void onAegisChangeApplyEventHandler(PankapuEventArgs args)
        {
            AegisChangeApplyEvent eventData = (AegisChangeApplyEvent)args.Event;

            if (eventData.Target == this)
            {
                // The aegis changes here, at the action's apply point, not when the change starts;
                // the animator reacts to the same event to swap skins.
                CurrentAegisType = eventData.AegisType;
            }
        }

        private void onAegisForbidStartEventHandler(PankapuEventArgs args)
        {
            AegisForbidStartEvent eventData = (AegisForbidStartEvent)args.Event;

            if (Equals(eventData.Target))
            {
                for (int i = 0; i < eventData.Aegises.Count; i++)
                {
                    addForbiddenAegis(eventData.Aegises[i]);
                }
            }
        }

        private void onAegisForbidEndEventHandler(PankapuEventArgs args)
        {
            AegisForbidEndEvent eventData = (AegisForbidEndEvent)args.Event;

            if (Equals(eventData.Target))
            {
                for (int i = 0; i < eventData.Aegises.Count; i++)
                {
                    removeForbiddenAegis(eventData.Aegises[i]);
                }
            }
        }

        private void onLifePointsChangeEventHandler(PankapuEventArgs args)
        {
            LifePointsChangeEvent eventData = (LifePointsChangeEvent)args.Event;

            if (Equals(eventData.Target))
            {
                switch (args.Priority)
                {
                    // A projectile whose aegis matches the current one is absorbed. The damage
                    // event is cancelled, and the projectile is flagged as absorbed. An absorb FX
                    // plays at a random rotation, the sprite flashes from white to transparent
                    // over 0.2, and ActionPointGain (25 by default) action points are added.
                    case EventDispatcher.EPriority.Validator:
                        if (eventData.Reason == EFeatureChangeReason.AttackHit)
                        {
                            ShmupProjectile shmupProjectile = eventData.Weapon as ShmupProjectile;
                            if (shmupProjectile && shmupProjectile.Aegis == CurrentAegisType)
                            {
                                shmupProjectile.Absorbsion = true;
                                eventData.IsCancelled = true;

                                SkeletonAnimationAutoDisable absorbsionFX = m_absbordFxPool.GetObject();
                                absorbsionFX.transform.eulerAngles = new Vector3(0.0f, 0.0f, Random.Range(0.0f, 360.0f));
                                absorbsionFX.AnimationName = CurrentAegisType == EAegisType.Bravery ? ABSORBSION_RED : ABSORBSION_BLUE;
                                absorbsionFX.gameObject.SetActive(true);

                                Animator.TweenTint(Color.white, new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.2f);

                                FeatureChangeAction featureChangeAction = ActionPool<FeatureChangeAction>.GetAction();
                                featureChangeAction.FeatureType = EFeatureType.ActionPoints;
                                featureChangeAction.Operation = EOperationType.Add;
                                featureChangeAction.BaseModifier = ActionPointGain;
                                featureChangeAction.Target = this;
                                featureChangeAction.Reason = EFeatureChangeReason.AttackHit;
                                featureChangeAction.Start();
                            }
                        }
                        break;
                    case EventDispatcher.EPriority.Condition:
                        // Only live hits that are not already covered by invulnerability start
                        // InvulnerabilityAfterHitDuration (1.0 by default) of invulnerability. In
                        // time trial, HurtLoss is added to the timer and shown at the collider
                        // centre.
                        if (!IsDead && !eventData.InvulnerabilityApplied)
                        {
                            if (eventData.Reason == EFeatureChangeReason.ActorHit || eventData.Reason == EFeatureChangeReason.AttackHit || eventData.Reason == EFeatureChangeReason.LethalZone)
                            {
                                LifePointsLossInvulnerabilityAction lifePointsLossInvulnerabilitAction = ActionPool<LifePointsLossInvulnerabilityAction>.GetAction();
                                lifePointsLossInvulnerabilitAction.Target = this;
                                lifePointsLossInvulnerabilitAction.Duration = InvulnerabilityAfterHitDuration;
                                lifePointsLossInvulnerabilitAction.Reason = EInvulnerabilityReason.Hit;
                                lifePointsLossInvulnerabilitAction.Start();

                                if (GameManager.TimeTrialEnabled)
                                {
                                    TextOverlayManager.CreateOverlay(TextOverlay.EType.PlayerLoseLife, m_hurtLoss, PositionCollider.Bounds.center);
                                    TimeManager.Singleton.AddTime(HurtLoss);
                                }
                            }
                        }
                        break;
                }
            }
        }

        private void onSpawnEndEventHandler(PankapuEventArgs args)
        {
            SpawnEndEvent eventData = (SpawnEndEvent)args.Event;

            if (eventData.Target == this)
            {
                // Input is enabled only once spawning has ended, so the player cannot move during
                // the spawn sequence.
                GameElementEnableAction controllerEnableAction = new GameElementEnableAction(GetComponent<SpaceChiiController>());
                controllerEnableAction.Start();
            }
        }

        private void onDespawnEndEventHandler(PankapuEventArgs args)
        {
            DespawnEndEvent eventData = (DespawnEndEvent)args.Event;

            if (eventData.Target == this)
            {
                // A despawn that ends while dead (reached after the animator's death FX calls
                // EndDespawn) ends the level with reason Death.
                if (IsDead)
                {
                    LevelEndAction levelEndAction = ActionPool<LevelEndAction>.GetAction();
                    levelEndAction.EndReason = ELevelEndReason.Death;
                    levelEndAction.Start();
                }
            }
        }

        /// <summary>
        /// Registered only in time trial. When this character's weapon hits an actor, WeaponHitGain
        /// is taken off the timer and the overlay is shown at the weapon's position.
        /// </summary>
        private void onWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent eventData = (WeaponHitEvent)args.Event;

            if (eventData.Weapon.Owner == this)
            {
                Actor actor = eventData.Target as Actor;
                if (actor)
                {
                    TextOverlayManager.CreateOverlay(TextOverlay.EType.PlayerWinLife, m_weaponHitGain, eventData.Weapon.Position);
                    TimeManager.Singleton.RemoveTime(WeaponHitGain);
                }
            }
        }
    }
}
