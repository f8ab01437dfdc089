/*
 * Defines the Tyracine boss as an enemy actor whose life is held by a LifePointsFeature, from
 * which MaxLifePoints, LifeBarProgress and IsDead are read. It spawns itself instantly at its own
 * position in Start. When its despawn starts it flags itself for a cut scene, starts a cut-scene
 * pause and uninitialises its life feature; when the despawn ends it stops the pause, clears the
 * flag and turns off BlockingCollider.
 */
using UnityEngine;

namespace Pankapu
{
    public class TyracineActor : Actor, IBoss
    {
        #region Fields
        public GameObject BlockingCollider;

        /// <summary>
        /// Created once in Awake, then started and stopped by the despawn handlers.
        /// </summary>
        PauseAction m_pauseAction;
        #endregion

        #region Properties
        public override EActorType ActorType { get { return EActorType.Enemy; } }

        public override EActorID ActorID { get { return EActorID.Tyracine; } }

        public LifePointsFeature LifePointsFeature { get; protected set; }

        public int MaxLifePoints { get { return LifePointsFeature.MaxValue; } }

        /// <summary>
        /// The float cast avoids integer division, e.g. 450 of 900 gives 0.5.
        /// </summary>
        public float LifeBarProgress { get { return LifePointsFeature.Value / (float)LifePointsFeature.MaxValue; } }

        /// <summary>
        /// Zero or negative life counts as dead.
        /// </summary>
        public override bool IsDead { get { return LifePointsFeature.Value <= 0; } }
        #endregion

        #region Monobehaviour
        protected override void Awake()
        {
            base.Awake();

            // Set in Awake so the flag holds before any hit.
            InvulnerabilityToDizziness = true;

            m_pauseAction = new PauseAction();
            m_pauseAction.PauseType = EPauseType.CutScene;
            LifePointsFeature = new LifePointsFeature(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            BlockingCollider = null;
            m_pauseAction = null;

            LifePointsFeature.Uninitialize();
            LifePointsFeature = null;
        }
        #endregion

        #region Enemy Callback
        protected override void Initialize()
        {
            // The feature built in Awake gets the values shown here; MaxLifePoints and
            // LifeBarProgress read from it.
            LifePointsFeature.Initialize(900, 600, 900);
        }

        protected override void Start()
        {
            base.Start();

            SpawnAction spawn = new SpawnAction();
            spawn.Target = this;
            // InstantSpawn with the current Position places the boss where it already stands.
            spawn.InstantSpawn = true;
            spawn.Position = Position;
            spawn.Start();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Added per enable and removed in OnDisable, so the handlers run only while active.
            EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Indicator, OnDespawnStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.DespawnEnd, EventDispatcher.EPriority.Indicator, OnDespawnEndEventHandler);
        }
        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Indicator, OnDespawnStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnEnd, EventDispatcher.EPriority.Indicator, OnDespawnEndEventHandler);
        }
        #endregion

        #region Callback
        private void OnDespawnStartEventHandler(PankapuEventArgs args)
        {
            DespawnStartEvent despawnstart = args.Event as DespawnStartEvent;
            // The Target check ignores despawns of other actors.
            if (despawnstart.Target == this)
            {
                TargetedByCutScene = true;
                m_pauseAction.Start();

                LifePointsFeature.Uninitialize();
            }
        }

        private void OnDespawnEndEventHandler(PankapuEventArgs args)
        {
            DespawnEndEvent despawnEnd = args.Event as DespawnEndEvent;
            if (despawnEnd.Target == this)
            {
                m_pauseAction.Stop();
                TargetedByCutScene = false;
                // The blocking collider stays active until the despawn has finished.
                BlockingCollider.SetActive(false);
            }
        }
        #endregion
    }
}
