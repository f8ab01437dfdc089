/*
 * Runs the boss's gameplay: constant rightward movement, random level zones spawned ahead of the
 * camera, a mudjin-driven stun in phase index 1, and laser attacks once the final phase's end
 * point is reached. compute runs each frame in this order: stun timer, movement and phase-3 camera
 * work, zone generation, attacks. The phase advances when the boss's life reaches its minimum. The
 * CurrentPhase setter sends the mudjins away, shows the last zone's life orb, clears the zone
 * history and raises CurrentPhaseChanged for the animator. Zone history, stun state and the next
 * zone position are shared between compute, generateNextZone and MudjinAttack.
 */
using Pankapu;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
    public class KingGelatoController : ActorController
    {
        #region Attributes
        public Renderer BodyRenderer;
        public GameObject LethalZone;
 
        /// <summary>
        /// The index of the zone in Phase1Zones array that should be repeated (-1 if none)
        /// </summary>
        [Header("Phase 1")]
        public int Phase1RepeatZone = -1;
        /// <summary>
        /// Random pool for phase index 0; Phase2Zones plays the same role for index 1.
        /// </summary>
        public KingGelatoRunnerZone[] Phase1Zones;
        public Transform FirstZonePosition;
        
		/// <summary>
        /// The index of the zone to use first in Phase2Zones array
        /// </summary>
        [Header("Phase 2")]
		public int Phase2FirstZone = 1;
        /// <summary>
        /// Phase2FirstZone picks the first entry used here after each phase change; later ones are
        /// random.
        /// </summary>
        public KingGelatoRunnerZone[] Phase2Zones;
        /// <summary>
        /// The mudjin prefab used in phase 2
        /// </summary>
        public KingGelatoMudjin MudjinPrefab;
        /// <summary>
        /// How much mudjin should hit the King Gelath to make it vulnerable
        /// </summary>
        public int MudjinToStun = 4;
        /// <summary>
        /// How long King Gelath's stunn is last
        /// </summary>
        public float MudjinStunDuration = 5.0f;
        /// <summary>
        /// The index of the zone in Phase2Zones array that should be repeated (-1 if none)
        /// </summary>
        public int Phase2RepeatZone = -1;

        /// <summary>
        /// Min-value of the time between each attack 
        /// </summary>
        public float TimeBetweenAttackMinValue = 4.5f;
        /// <summary>
        /// Max-value of the time between each attack
        /// </summary>
        public float TimeBetweenAttackMaxValue = 5.5f;

        /// <summary>
        /// The final zone position in Phase 3.
        /// </summary>
        [Header("Phase 3")]
		public KingGelatoEndZone EndZone;

        /// <summary>
        /// generateNextZone and the phase-change logic read life points and LaserBeam from this
        /// cast of Target.
        /// </summary>
        private KingGelato m_target;
        // Timer and timer-duration for attack in phase 3
        private float m_attackTimer;
        private float m_attackTimerDuration;

        /// <summary>
        /// Mudjins attached to the boss in phase index 1; their count reaching MudjinToStun starts
        /// the stun.
        /// </summary>
        private List<KingGelatoMudjin> m_mudjins = new List<KingGelatoMudjin>();
        /// <summary>
        /// Latest instantiated zone; the CurrentPhase setter turns on its LifeOrb.
        /// </summary>
        private KingGelatoRunnerZone m_lastGeneratedZone;

        /// <summary>
        /// Set to false once EndZone is placed, which stops zone generation and enables the phase-3
        /// movement checks.
        /// </summary>
        private bool m_generateZone;
        /// <summary>
        /// Set when the boss stops at the end target; attacks only start after this.
        /// </summary>
        private bool m_phase3Reached;
        private bool m_mudjinStunTimerEnabled;
        private int m_currentPhase;
        /// <summary>
        /// Left position for the next zone; each new zone advances it by that zone's width.
        /// </summary>
        private Vector3 m_nextZonePosition;
        /// <summary>
        /// One EventArgs instance is reused for every event raised here.
        /// </summary>
        private EventArgs m_eventArgs = new EventArgs();
        /// <summary>
        /// Holds the last two chosen zone indexes so a random pick never repeats either of them. It
        /// is cleared on phase change so the next phase starts fresh.
        /// </summary>
        private Queue<int> m_previousZoneIndexes = new Queue<int>();
        private MonoBehaviourPool<KingGelatoMudjin> m_phase2_mudjinPool;

        private static KingGelatoController s_singleton;
        #endregion Attributes

        #region Properties
        public bool Move
        {
            get;
            set;
        }

        public event EventHandler MudjinStunTimerEnabledChanged;
        /// <summary>
        /// Is the Mudjin Stun timer should be incremented or not ?
        /// </summary>
        public bool MudjinStunTimerEnabled
        {
            get
            {
                return m_mudjinStunTimerEnabled;
            }
            private set
            {
                // Repeated sets with the same value raise no event.
                if(m_mudjinStunTimerEnabled == value)
                {
                    return;
                }

                m_mudjinStunTimerEnabled = value;
                if(MudjinStunTimerEnabledChanged != null)
                {
                    MudjinStunTimerEnabledChanged(this, m_eventArgs);
                }
            }
        }

        /// <summary>
        /// How long is King Gelatht stunned ?
        /// </summary>
        public float MudjinStunTimer
        {
            get;
            private set;
        }

        public event EventHandler CurrentPhaseChanged;
        public int CurrentPhase
        {
            get
            {
                return m_currentPhase;
            }
            private set
            {
                if(m_currentPhase == value)
                {
                    return;
                }
                // hideMudjins also turns the stun timer off, which can raise
                // MudjinStunTimerEnabledChanged before the phase event.
                hideMudjins();

                if(m_lastGeneratedZone)
                {
                    m_lastGeneratedZone.LifeOrb.SetActive(true);
                }
                
                m_currentPhase = value;
                // An empty history is how generateNextZone detects the first zone of phase index
                // 1.
                m_previousZoneIndexes.Clear();

                if (CurrentPhaseChanged != null)
                {
                    CurrentPhaseChanged(this, m_eventArgs);
                }
            }
        }

        public static KingGelatoController Singleton
        {
            get
            {
                // Unity's bool check also treats a destroyed instance as missing, so the lookup
                // runs again.
                if(!s_singleton)
                {
                    s_singleton = GameObject.FindObjectOfType<KingGelatoController>();
                }
                return s_singleton;
            }
        }

        #endregion Properties

        #region Methods
        protected override void initializeVars()
        {
            // Zone placement starts at FirstZonePosition, so it must be assigned before the vars
            // are initialised.
            m_nextZonePosition = FirstZonePosition.position;
            m_mudjins.Clear();
            m_phase3Reached = false;
            MudjinStunTimerEnabled = false;
            m_generateZone = true;
            Move = true;
        }

        #region Unity
        protected override void Awake()
        {
            base.Awake();
            m_target = Target as KingGelato;

            // Pool created with 4 mudjins; GenerateMudjin draws from it.
            m_phase2_mudjinPool = new MonoBehaviourPool<KingGelatoMudjin>(MudjinPrefab, 4, true, null);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            BodyRenderer = null;
            LethalZone = null;
            Phase1Zones = null;
            FirstZonePosition = null;
            Phase2Zones = null;
            MudjinPrefab = null;
            EndZone = null;
            m_target = null;
            m_mudjins = null;
            m_lastGeneratedZone = null;

            if(m_phase2_mudjinPool != null)
            {
                m_phase2_mudjinPool.Destroy();
                m_phase2_mudjinPool = null;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EventDispatcher.Singleton.addEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Condition, new PankapuEventHandler(onSpawnEndEventHandler));
            EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, new PankapuEventHandler(onLifePointsChangedEventHandler));
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Condition, new PankapuEventHandler(onSpawnEndEventHandler));
            EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, new PankapuEventHandler(onLifePointsChangedEventHandler));
        }
        #endregion Unity

        protected override void compute(float deltaTime)
        {
            if(Target.HasSpawned)
            {
                // Gestion de la rigidité
                if(MudjinStunTimerEnabled)
                {
                    MudjinStunTimer += deltaTime;
                    // hideMudjins turns the timer off here; movement resumes only when the
                    // animator's stun-end clip finishes.
                    if(MudjinStunTimer > MudjinStunDuration)
                    {
                        hideMudjins();
                    }
                }

                // Mouvement
                if(Move)
                {
                    // Fixed speed of 5 units per second to the right.
                    Position += 5.0f * Vector3.right * deltaTime;
                    // Phase 3 actions
                    if(!m_generateZone)
                    {
                        // Si le joueur passe le point de référence du KingGelath où la camera se bloque,
                        // Ce dernier passe par dessus le joueur (cinématique)
                        if(InSceneSingleton<GameManager>.Singleton.MainCamera.Position.x > EndZone.KingGelathTargetPosition.position.x)
                        {
                            LethalZone.SetActive(false);

                            // Modifier la position de la caméra
                            InSceneSingleton<GameManager>.Singleton.MainCamera.Target = EndZone.KingGelathTargetPosition;
                            InSceneSingleton<GameManager>.Singleton.MainCamera.TargetOffset = new Rect(0.0f, InSceneSingleton<GameManager>.Singleton.MainCamera.Position.y - EndZone.KingGelathTargetPosition.position.y, 0.0f, 0.0f);

                            // Forcer le zoom
                            CameraForcedZoomAction camwork = new CameraForcedZoomAction();
                            camwork.Target = InSceneSingleton<GameManager>.Singleton.MainCamera;
                            camwork.Zoom = 0.56f;
                            camwork.Speed = 0.5f;
                            camwork.Start();
                        }

                        // Clamps the boss onto the end target, stops it and rolls the first attack
                        // delay.
                        if(Position.x >= EndZone.KingGelathTargetPosition.position.x)
                        {
                            Position = new Vector3(EndZone.KingGelathTargetPosition.position.x, Position.y, Position.z);
                            Move = false;
                            m_phase3Reached = true;
                            m_attackTimerDuration = UnityEngine.Random.Range(TimeBetweenAttackMinValue, TimeBetweenAttackMaxValue);
                        }
                    }
                }

                // Zone aléatoire
                if(m_generateZone)
                {
                    GameCamera gameCamera = InSceneSingleton<GameManager>.Singleton.MainCamera;
                    Camera cam = gameCamera.Camera;
                    float camSizeY = cam.orthographicSize;
                    float camSizeX = camSizeY * cam.aspect;

                    // Spawns a zone once the next slot is within 5 units past the camera's right
                    // edge. Example: camera x 100, size 5, aspect 16/9 gives an edge at 108.889,
                    // so generation happens while the next x is below 113.889.
                    if(m_nextZonePosition.x < gameCamera.Position.x + camSizeX + 5.0f)
                    {
                        generateNextZone();
                    }
                }

                // Gestion des attaques du roi
                if(CurrentPhase == 2 && m_phase3Reached)
                {
                    m_attackTimer += deltaTime;
                    if(m_attackTimer > m_attackTimerDuration)
                    {
                        m_attackTimer = 0.0f;
                        // Each attack rolls a new delay between TimeBetweenAttackMinValue and
                        // TimeBetweenAttackMaxValue (4.5 to 5.5 by default).
                        m_attackTimerDuration = UnityEngine.Random.Range(TimeBetweenAttackMinValue, TimeBetweenAttackMaxValue);
                        m_target.LaserBeam.Target = Player.Singleton.CachedTransform;
                        // Aims one unit above the player's transform.
                        m_target.LaserBeam.TargetOffset = Vector3.up;
                        m_target.LaserBeam.Use();
                    }
                }
            }
        }

        private void hideMudjins()
        {
            for(int iMudj = 0; iMudj < m_mudjins.Count; iMudj++)
            {
                // Each attached mudjin is sent 10 units to the left of where it is.
                m_mudjins[iMudj].GoAway(m_mudjins[iMudj].Position + Vector3.left * 10.0f);
            }
            m_mudjins.Clear();

            MudjinStunTimerEnabled = false;
        }

        private void onLifePointsChangedEventHandler(PankapuEventArgs args)
        {
            LifePointsChangeEvent e = args.Event as LifePointsChangeEvent;
            // The phase advances each time the boss's life lands exactly on its minimum value.
            if(e.Target.Equals(Target) && m_target.LifePointsFeature.Value == m_target.LifePointsFeature.MinValue)
            {
                CurrentPhase++;
            }
        }

        private void onSpawnEndEventHandler(PankapuEventArgs args)
        {
            SpawnEndEvent e = args.Event as SpawnEndEvent;
            if(e.Target == Target)
            {
                // The first zone is laid down as soon as the boss finishes spawning.
                generateNextZone();
            }
        }

        private void generateNextZone()
        {
            // In phase index 2, EndZone is placed once at the next slot instead of a random zone.
            if(CurrentPhase == 2)
            {
                m_generateZone = false;
                EndZone.transform.position = m_nextZonePosition;
                EndZone.gameObject.SetActive(true);
                EndZone.Initialize();
            }
            else
            {
                bool needToSpanwCrystals = false;
                int zoneIndex;

                if(CurrentPhase == 0)
                {
                    do
                    {
                        zoneIndex = UnityEngine.Random.Range(0, Phase1Zones.Length);
                    } while(m_previousZoneIndexes.Contains(zoneIndex));
                }
                else
                {
                    // An empty history means this is the first zone since the phase changed, so
                    // the fixed Phase2FirstZone is used and its crystals are enabled.
                    needToSpanwCrystals = m_previousZoneIndexes.Count == 0;
                    
                    if( needToSpanwCrystals )
                    {
                        zoneIndex = Phase2FirstZone;
                    }
                    else
                    {
                        do
                        {
                            zoneIndex = UnityEngine.Random.Range(0, Phase2Zones.Length);
                        } while(m_previousZoneIndexes.Contains(zoneIndex));
                    }
                }

                m_previousZoneIndexes.Enqueue(zoneIndex);
                // Only the two most recent indexes stay, e.g. picks 3, 1, 4 leave {1, 4} excluded
                // for the next draw.
                if(m_previousZoneIndexes.Count > 2)
                {
                    m_previousZoneIndexes.Dequeue();
                }

                if(CurrentPhase == 0)
                {
                    m_lastGeneratedZone = GameObject.Instantiate<KingGelatoRunnerZone>(Phase1Zones[zoneIndex]);
                }
                else
                {
                    m_lastGeneratedZone = GameObject.Instantiate<KingGelatoRunnerZone>(Phase2Zones[zoneIndex]);
                }
                m_lastGeneratedZone.transform.position = m_nextZonePosition;
                m_lastGeneratedZone.IsInstance = true;
                m_lastGeneratedZone.gameObject.SetActive(true);
                // The following zone starts where this one ends along x.
                m_nextZonePosition.x += m_lastGeneratedZone.Size.x;

                if(needToSpanwCrystals) //enable only the first phase crystals for Phase2
                {
                    m_lastGeneratedZone.StartCrystals.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Takes a mudjin from the pool, places it and activates it; the caller receives the
        /// instance.
        /// </summary>
        public KingGelatoMudjin GenerateMudjin(Vector3 position)
        {
            // Apparition d'un mudjin
            KingGelatoMudjin mudjin = m_phase2_mudjinPool.GetObject();
            mudjin.Position = position;
            mudjin.gameObject.SetActive(true);

            return mudjin;
        }

        public void MudjinAttack(KingGelatoMudjin mudjin)
        {
            // for zone with only mudjin attack
            if(m_mudjins.Count < MudjinToStun && CurrentPhase == 1)
            {
                mudjin.KingGelatoRenderer = BodyRenderer;
                mudjin.Target = CachedTransform;
                mudjin.TargetOffset = new Vector3(0.0f, BodyRenderer.bounds.size.y * 0.3f, 0.0f);
                mudjin.Radius = BodyRenderer.bounds.size.x * 0.6f;
                mudjin.Fixed = false;
                m_mudjins.Add(mudjin);

                // The mudjin that brings the count to MudjinToStun (4 by default) starts the stun:
                // timer reset and movement stopped.
                if(m_mudjins.Count == MudjinToStun)
                {
                    // Madjin stun the King Gelatho
                    MudjinStunTimerEnabled = true;
                    MudjinStunTimer = 0.0f;
                    Move = false;
                }
            }
            else
            {
                mudjin.Fixed = false;
                // Destination is one full camera width to the left of the camera centre.
                mudjin.GoAway(InSceneSingleton<GameManager>.Singleton.MainCamera.Position + Vector3.left * InSceneSingleton<GameManager>.Singleton.MainCamera.Camera.orthographicSize * InSceneSingleton<GameManager>.Singleton.MainCamera.Camera.aspect * 2.0f);
            }
        }
        #endregion Methods
    }
}
