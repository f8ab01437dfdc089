/*
 * Runs a boss fight through an ordered array of state components, each playing a looping list of
 * scripted actions. Awake builds two object pools, records the wind collider's starting size and
 * gives the first state the boss, its animator and this controller. Each compute tick fires
 * falling projectiles on a fixed interval, then runs the current state unless the boss is dizzy.
 * When the boss's dizziness ends, the fight moves to the next state. While the component is
 * enabled, it also handles two events: when one of the boss's ray weapons shuts down it spawns
 * shooters at the positions the last ray action recorded, and when the boss despawns it explodes
 * every track platform.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Pankapu
{
    public class GangreynBossController : ActorController
    {
        public GangreynBossAnimator Animator;
        public FlyingActorBehaviour Behaviour;
        /// <summary>
        /// Target cast to GangreynBoss in Awake; every state action reaches the boss's weapons
        /// through this reference.
        /// </summary>
        GangreynBoss m_target;
        public Transform LeftSpawn;
        public Transform RightSpawn;
        public Sequencer PlatformSequencer;
        public FollowingTrackPlatformGenerator[] LoopPlatforms;
        public FollowingTrackPlatformGenerator[] ProjectilePlatforms;
        public GameObject Wind;
        public BoxCollider2D WindCollider;
        public WindDisplay WindDisplay;
        public GameObject LifeOrb;
        public GameObject PlatformExplosionPrefab;

        /// <summary>
        /// Explosion effects placed where platforms are removed when the boss despawns.
        /// </summary>
        GameObjectPool m_platformExplosionPool;

        /// <summary>
        /// Collider size read in Awake, before any action resizes it; ActivateWind grows the
        /// collider back toward this height.
        /// </summary>
        public Vector2 InitialWindSize
        {
            get;
            private set;
        }

        public int CurrentStateIndex
        {
            get;
            private set;
        }

        public GangreynBossControllerState[] States;
        /// <summary>
        /// Seconds between falling projectile throws; zero means throwing is off.
        /// </summary>
        private float m_fallingProjectileTick;
        private float m_fallingProjectileTimer;
        GangreynBossControllerState m_currentState;

        public GameObjectPool LifeOrbPool
        {
            get;
            private set;
        }

        /// <summary>
        /// Filled by ray actions and read when a ray weapon deactivates, so it always holds the
        /// positions chosen by the most recent ray action.
        /// </summary>
        public List<Transform> SpawnAtPositions
        {
            get;
            private set;
        }

        /// <summary>
        /// Primes the timer to a full tick only when throwing was off, so the first throw happens
        /// on the next compute with a positive deltaTime. If throwing is already on, only the
        /// interval changes and the time already counted is kept.
        /// </summary>
        public void EnableFallingProjectile(float tick)
        {
            if (m_fallingProjectileTick == 0)
            {
                m_fallingProjectileTimer = tick;
            }
            m_fallingProjectileTick = tick;
        }
        public void DisableFallingProjectile()
        {
            m_fallingProjectileTick = 0;
        }

        public GangreynBossControllerState CurrentState
        {
            get
            {
                return m_currentState;
            }
            // Setting a state wires the boss, animator and controller into its actions and resets
            // it to its first action; null skips this.
            private set
            {
                m_currentState = value;

                if (m_currentState)
                {
                    m_currentState.Initialize(m_target, Animator, this);
                }
            }
        }

        bool m_startNextPhase;
        /// <summary>
        /// Callers must not advance past the last entry of States, or the array access throws.
        /// </summary>
        public void NextState()
        {
            CurrentStateIndex++;
            CurrentState = States[CurrentStateIndex];

            // Entering the third state doubles falling projectile speed and reverses every loop
            // platform generator, starting it at edge 0 with distance progress 1.
            if (CurrentStateIndex == 2)
            {
                m_target.FallingProjectileThrower.ProjectileSpeed *= 2;

                for (int i = 0; i < LoopPlatforms.Length; i++)
                {
                    FollowingTrackPlatformGenerator generator = LoopPlatforms[i];

                    generator.GoForward = false;
                    generator.StartEdge = 0;
                    generator.StartEdgeDistanceProgress = 1;
                }
            }
        }

        /// <summary>
        /// Order matters: m_target must be set before the state is assigned, because the
        /// CurrentState setter passes it to the state's Initialize.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            m_platformExplosionPool = new GameObjectPool(PlatformExplosionPrefab, 1);
            SpawnAtPositions = new List<Transform>();
            InitialWindSize = WindCollider.size;
            LifeOrbPool = new GameObjectPool(LifeOrb, 1);

            m_target = Target as GangreynBoss;

            CurrentState = States[CurrentStateIndex];
        }

        /// <summary>
        /// Destroys both pools and drops every reference held by this component.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Animator = null;
            Behaviour = null;
            m_target = null;
            LeftSpawn = null;
            RightSpawn = null;
            PlatformSequencer = null;
            LoopPlatforms = null;
            ProjectilePlatforms = null;
            Wind = null;
            WindCollider = null;
            WindDisplay = null;
            LifeOrb = null;
            if (LifeOrbPool != null)
            {
                LifeOrbPool.Destroy();
            }
            LifeOrbPool = null;
            PlatformExplosionPrefab = null;
            if (m_platformExplosionPool != null)
            {
                m_platformExplosionPool.Destroy();
            }
            m_platformExplosionPool = null;
            States = null;
            m_currentState = null;
            SpawnAtPositions = null;
        }

        protected override void initializeVars()
        {
            
        }

        /// <summary>
        /// Handlers are added here and removed with the same arguments in OnDisable, so disabling
        /// and re-enabling does not register them twice.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponDesactivation, EventDispatcher.EPriority.Condition, onWeaponDesactivationEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessEnd, EventDispatcher.EPriority.Condition, onDizzinessEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponDesactivation, EventDispatcher.EPriority.Condition, onWeaponDesactivationEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessEnd, EventDispatcher.EPriority.Condition, onDizzinessEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
        }

        /// <summary>
        /// The while loop catches up when one frame spans several intervals. Example: tick 0.5,
        /// timer 0.4, deltaTime 0.7 gives 1.1, which throws twice and leaves 0.1. The test is
        /// strictly greater, so a timer exactly equal to the tick does not throw yet.
        /// </summary>
        protected override void compute(float deltaTime)
        {
            if (m_fallingProjectileTick != 0)
            {
                m_fallingProjectileTimer += deltaTime;
                while (m_fallingProjectileTimer > m_fallingProjectileTick)
                {
                    m_target.FallingProjectileThrower.Use();
                    m_fallingProjectileTimer -= m_fallingProjectileTick;

                }
            }

            // States pause while the boss is dizzy; the value returned by the state's Run is not
            // used here.
            if (!Target.IsDizzy)
            {
                CurrentState.Run(deltaTime);
            }
        }

        /// <summary>
        /// Only the end of this boss's own dizziness advances the fight.
        /// </summary>
        private void onDizzinessEndEventHandler(PankapuEventArgs args)
        {
            DizzinnessEndEvent evt = args.Event as DizzinnessEndEvent;

            if (Target.Equals(evt.Actor))
            {
                NextState();
            }
        }

        /// <summary>
        /// The sequencer is stopped first so it creates no new platforms. Every active
        /// FollowingTrackPlatform in the scene is then replaced by a pooled explosion at its
        /// position.
        /// </summary>
        private void onDespawnStartEventHandler(PankapuEventArgs args)
        {
            DespawnStartEvent evt = args.Event as DespawnStartEvent;

            if (evt.Target == Target)
            {
                PlatformSequencer.enabled = false;
                FollowingTrackPlatform[] platforms = FindObjectsOfType<FollowingTrackPlatform>();
                for (int i = 0; i < platforms.Length; i++)
                {
                    GameObject platform = m_platformExplosionPool.GetObject();
                    platform.transform.position = platforms[i].Position;
                    platform.SetActive(true);
                    platforms[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Only the boss's five ray weapons trigger spawns, and none are spawned once the boss is
        /// dead. Each recorded position spawns one shooter, which is made immobile with cone
        /// shooting.
        /// </summary>
        private void onWeaponDesactivationEventHandler(PankapuEventArgs args)
        {
            WeaponDesactivationEvent evt = args.Event as WeaponDesactivationEvent;

            if (evt.Weapon == m_target.BottomRay || evt.Weapon == m_target.TopRay || evt.Weapon == m_target.BottomTopRay || evt.Weapon == m_target.RectRay || evt.Weapon == m_target.CrossRay)
            {
                if (!Target.IsDead)
                {
                    for (int i = 0; i < SpawnAtPositions.Count; i++)
                    {
                        Transform t = SpawnAtPositions[i];
                        // True when the spawn transform lies to the right of its parent.
                        bool xSign = t.localPosition.x > 0;

                        Actor a = ActorManager<ShmupManager>.Singleton.Spawn(t.position, xSign, true, string.Empty, false, true);
                        ShmupController shmup = a.GetComponent<ShmupController>();
                        shmup.Immobile = true;
                        shmup.ShootMode = ShmupController.EShootMode.Cone;
                    }
                }
            }
        }
    }
}
