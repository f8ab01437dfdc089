/*
 * Drives a Magmato enemy each frame. While not dizzy, it either counts a charge toward
 * self-destruction or walks, turns toward the enemy target and from time to time plays a spit
 * animation whose "spit" event throws a spawned Explosyn. A charge starts once the enemy target
 * comes within ExplosionDistanceTrigger; after ExplosionDelay seconds it applies a suicide
 * life-point change, turns on the Explosion zone, shakes the camera and flashes a tint. Animation
 * start and end callbacks, plus spawn, despawn and weapon-hit events, set the IsRunning,
 * IsInvokingExplosyn and turn-to-target flags that compute reads. BlockingAnimationCount goes up
 * when a spit or a charge starts, and goes down when the spit ends or the actor despawns during a
 * charge.
 */
using UnityEngine;


namespace Pankapu
{
    public class MagmatoController : RunnerBasicController<Magmato>
    {

        #region Attributes

        public MagmatoAnimator Animator;

        /// <summary>
        /// When set, compute never starts the run animation, and the actor turns toward the target
        /// only if ImmobileTurnToTarget is also set.
        /// </summary>
        public bool Immobile;
        /// <summary>
        /// Read only when Immobile is set; the actor then faces the enemy target on every frame
        /// that is outside a charge.
        /// </summary>
        public bool ImmobileTurnToTarget;

        /// <summary>
        /// World distance from the enemy target to this controller's position below which a charge
        /// starts; it is checked only while no spit is in progress.
        /// </summary>
        public float ExplosionDistanceTrigger = 3.0f;
        /// <summary>
        /// Seconds of charging before detonation. The comparison is strict, so with 2.0 the
        /// explosion fires on the first frame the timer passes 2.0.
        /// </summary>
        public float ExplosionDelay = 2.0f;

        public bool InvokeEnabled = true;
        /// <summary>
        /// startInvokeTimer picks the pause before the next spit from this range.
        /// </summary>
        public float InvokeMinDelay = 3.0f;
        public float InvokeMaxDelay = 5.0f;
        /// <summary>
        /// Throw power range; the drawn value is negated when the actor faces left.
        /// </summary>
        public float InvokeMinPower = 5.0f;
        public float InvokeMaxPower = 10.0f;
        /// <summary>
        /// Angles in degrees, passed to Random.Range as min then max and converted to radians
        /// before StartThrow.
        /// </summary>
        public float InvokeMinAngle = 45.0f;
        public float InvokeMaxAngle = 35.0f;

        /// <summary>
        /// Lethal zone that is switched on when a charge completes.
        /// </summary>
        public LethalZone Explosion;

        /// <summary>
        /// The invoke timer counts up only while enabled; a spit starts once it passes
        /// m_invokeDuration.
        /// </summary>
        bool m_invokeTimerEnabled;
        float m_invokeTimer;
        float m_invokeDuration;

        float m_explosionChargeTimer;
        /// <summary>
        /// Set when a weapon hits this actor, and cleared once the actor has turned to face the
        /// target.
        /// </summary>
        bool m_turnToTarget;

        /// <summary>
        /// Created once in Awake and reused for every charge; it is started when a charge begins
        /// and stopped on despawn.
        /// </summary>
        DizzinessInvulnerabilityAction m_dizzinessInvulnerabilityAction;

        #endregion // Attributes

        #region Properties

        /// <summary>
        /// True from the start of the run animation until OK_run ends. This stops the run from
        /// restarting every frame and delays spits and turns until the run finishes.
        /// </summary>
        public bool IsRunning { get; private set; }
        /// <summary>
        /// True from the start of the spit animation until OK_spit ends; no charge can start during
        /// this time.
        /// </summary>
        public bool IsInvokingExplosyn { get; private set; }
        public bool IsChargingExplosion { get; private set; }
        /// <summary>
        /// Stays true after detonation: clearing IsChargingExplosion freezes the timer above the
        /// delay until StartChargeExplosion or initializeVars resets it.
        /// </summary>
        public bool HasExploded
        {
            get { return m_explosionChargeTimer > ExplosionDelay; }
        }

        #endregion // Properties

        #region Variable Initialization

        /// <summary>
        /// Puts the charge, spit and run state back to idle; the inspector settings are left alone.
        /// </summary>
        protected override void initializeVars()
        {
            IsRunning = false;
            IsInvokingExplosyn = false;

            m_invokeTimerEnabled = false;
            m_invokeTimer = 0.0f;
            m_invokeDuration = 0.0f;

            IsChargingExplosion = false;
            m_explosionChargeTimer = 0.0f;

            m_turnToTarget = false;
        }

        #endregion // Variables Initialization

        #region Unity Interface

        protected override void Awake()
        {
            base.Awake();

            m_dizzinessInvulnerabilityAction = new DizzinessInvulnerabilityAction();
            m_dizzinessInvulnerabilityAction.Target = Actor;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Animator = null;
            Explosion = null;

            m_dizzinessInvulnerabilityAction = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // The subscriptions made here are removed in OnDisable. Animator must be assigned
            // before the component is enabled, or subscribing throws.
            Animator.AnimationEvent += OnAnimationEvent;
            Animator.AnimationEnd += OnAnimationEnded;

            EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, OnDespawnStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Condition, OnSpawnEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, OnWeaponHitEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            Animator.AnimationEvent -= OnAnimationEvent;
            Animator.AnimationEnd -= OnAnimationEnded;

            EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, OnDespawnStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Condition, OnSpawnEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, OnWeaponHitEventHandler);
        }

        /// <summary>
        /// The invoke timer advances even while the actor is dizzy, charging or running, so a spit
        /// can already be due when those states end.
        /// </summary>
        protected override void compute(float deltaTime)
        {
            if(m_invokeTimerEnabled)
            {
                m_invokeTimer += deltaTime;
            }

            // Dizziness freezes all behaviour, including the charge timer.
            if(!Actor.IsDizzy)
            {
                if(IsChargingExplosion)
                {
                    m_explosionChargeTimer += deltaTime;

                    // Detonation: everything in this block runs on a single frame.
                    if(m_explosionChargeTimer > ExplosionDelay)
                    {
                        // A pooled action with reason Suicide on LifePoints removes the actor's
                        // life points through the feature system.
                        FeatureChangeAction featureChangeAction = ActionPool<FeatureChangeAction>.GetAction();
                        featureChangeAction.Target = Actor;
                        featureChangeAction.Reason = EFeatureChangeReason.Suicide;
                        featureChangeAction.FeatureType = EFeatureType.LifePoints;
                        featureChangeAction.Source = this;
                        featureChangeAction.Start();

                        Explosion.gameObject.SetActive(true);

                        // Explosion Effect
                        InSceneSingleton<GameManager>.Singleton.MainCamera.ShakeShakeShake(Vector2.one, 0.25f, false);
                        
                        TintManager.Singleton.TweenForcedTint(new Color(1.0f, 1.0f, 1.0f, 0.3f), 0.0f, 0.0f, Helper.Math.EEasingType.Linear, true, Helper.Math.EEasingType.Linear, 0.3f, false);

                        // Clearing the flag keeps this block from running again; the timer stays
                        // above the delay, so HasExploded stays true.
                        IsChargingExplosion = false;
                    }
                }
                else
                {
                    if(!IsInvokingExplosyn)
                    {
                        if(ExplosionDistanceTrigger > Vector2.Distance(InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position, Position))
                        {
                            StartChargeExplosion();
                        }
                    }

                    // Checked again because StartChargeExplosion may have set the flag just above,
                    // which skips movement and spitting on that frame.
                    if(!IsChargingExplosion)
                    {
                        if(Immobile)
                        {
                            if(ImmobileTurnToTarget)
                            {
                                LookingToTheRight = InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x > Position.x;
                                m_turnToTarget = false;
                            }
                        }
                        else
                        {
                            // A pending turn after a hit waits until the run animation has ended,
                            // so the actor never flips direction mid-run.
                            if(m_turnToTarget && !IsRunning)
                            {
                                LookingToTheRight = InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x > Position.x;
                                m_turnToTarget = false;
                            }
                        }

                        // Move is called only while a movement is already active; the run start
                        // below plays the animation but does not start movement itself.
                        if(Actor.IsMoving)
                        {
                            Move();
                        }
                        
                        if(InvokeEnabled)
                        {
                            if(Actor.IsGrounded)
                            {
                                if(!IsRunning)
                                {
                                    // The timer is switched off as soon as a spit starts, so at
                                    // most one spit can be pending; OnAnimationEnded switches it
                                    // on again.
                                    if(m_invokeTimerEnabled)
                                    {
                                        // Example: with a drawn duration of 4.0, a timer of 4.02
                                        // starts the spit.
                                        if(m_invokeTimer > m_invokeDuration)
                                        {
                                            IsInvokingExplosyn = true;
                                            m_invokeTimerEnabled = false;

                                            // This block is undone in OnAnimationEnded when
                                            // OK_spit finishes.
                                            ++Animator.BlockingAnimationCount;
                                            Animator.PlayAnimation(MagmatoAnimator.OK_spit);
                                        }
                                    }
                                }
                            }
                        }
                        
                        // IsRunning clears when OK_run ends, so this plays the run animation again
                        // after each pass for as long as the actor can move.
                        if(!IsInvokingExplosyn && !IsRunning)
                        {
                            if(Actor.CanMove())
                            {
                                if(!Immobile)
                                {
                                    Animator.PlayAnimation(MagmatoAnimator.OK_run);
                                    IsRunning = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion // Unity Interface

        #region Tools

        /// <summary>
        /// The early return prevents a second increment of BlockingAnimationCount and a restart of
        /// the charge timer.
        /// </summary>
        public void StartChargeExplosion()
        {
            if(IsChargingExplosion)
            {
                return;
            }

            // The actor stands still while charging; compute skips movement until the charge ends.
            if(Actor.IsMoving)
            {
                Actor.EndMovement();
            }

            IsChargingExplosion = true;

            m_explosionChargeTimer = 0.0f;
            ++Animator.BlockingAnimationCount;

            // The start animation plays once, then the loop repeats until something else replaces
            // it.
            Animator.PlayAnimations(new MagmatoAnimator.AnimationInfo(MagmatoAnimator.OK_explosion_01_start, false), new MagmatoAnimator.AnimationInfo(MagmatoAnimator.OK_explosion_02_loop, true));

            m_dizzinessInvulnerabilityAction.Start();
        }

        #endregion // Tools

        #region Callbacks

        /// <summary>
        /// Starting the timer and then setting it to its duration makes the first spit due at once.
        /// Example: duration 3.7, timer set to 3.7; the next frame adds 0.016, giving 3.716 &gt;
        /// 3.7, so the spit plays if the actor is grounded and not running.
        /// </summary>
        void OnSpawnEndEventHandler(PankapuEventArgs args)
        {
            SpawnEndEvent spawnEndEvent = args.Event as SpawnEndEvent;

            if(spawnEndEvent.Target == Actor)
            {
                startInvokeTimer();

                m_invokeTimer = m_invokeDuration;
            }
        }

        /// <summary>
        /// Only the blocking increment from a charge is undone here.
        /// </summary>
        void OnDespawnStartEventHandler(PankapuEventArgs args)
        {
            DespawnStartEvent despawnStartEvent = args.Event as DespawnStartEvent;

            if(despawnStartEvent.Target == Actor)
            {
                m_dizzinessInvulnerabilityAction.Stop();

                if(IsChargingExplosion)
                {
                    --Animator.BlockingAnimationCount;
                }
            }
        }

        void OnWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent weaponHitEvent = args.Event as WeaponHitEvent;

            if(weaponHitEvent.Target == Actor)
            {
                m_turnToTarget = true;
            }
        }

        /// <summary>
        /// "spit" is an event key on the Spine animation. The Explosyn spawns 0.5 units ahead of
        /// the actor in its facing direction and 1 unit up, with its actor activation turned on.
        /// </summary>
        void OnAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e)
        {
            if(e.Data.Name == "spit")
            {
                Explosyn explosyn = ActorManager<ExplosynManager>.Singleton.Spawn(Position + new Vector3(LookingToTheRight ? 0.5f : -0.5f, 1.0f), LookingToTheRight, true, string.Empty, false, true) as Explosyn;
                explosyn.Activator.ActorsActivated = true;

                // The power's sign follows facing: a drawn 7 becomes -7 when the actor looks left.
                explosyn.StartThrow(LookingToTheRight ? UnityEngine.Random.Range(InvokeMinPower, InvokeMaxPower) : -UnityEngine.Random.Range(InvokeMinPower, InvokeMaxPower), UnityEngine.Random.Range(InvokeMinAngle, InvokeMaxAngle) * Mathf.Deg2Rad, true);
            }
        }

        void OnAnimationEnded(Spine.TrackEntry trackEntry)
        {
            string animation = trackEntry.Animation.Name;

            // Clearing this lets compute replay the run, make a pending turn or start a due spit
            // on the next frame.
            if(animation == MagmatoAnimator.OK_run)
            {
                IsRunning = false;
            }

            if(animation == MagmatoAnimator.OK_spit)
            {
                // The guard pairs this decrement with the increment made in compute when the spit
                // began.
                if(IsInvokingExplosyn)
                {
                    --Animator.BlockingAnimationCount;
                    IsInvokingExplosyn = false;
                    
                    startInvokeTimer();
                }
            }
        }

        #endregion // Callbacks

        /// <summary>
        /// Restarts the pause before the next spit, using a fresh random duration between
        /// InvokeMinDelay and InvokeMaxDelay.
        /// </summary>
        void startInvokeTimer()
        {
            m_invokeTimerEnabled = true;
            m_invokeTimer = 0.0f;
            m_invokeDuration = UnityEngine.Random.Range(InvokeMinDelay, InvokeMaxDelay);
        }
    }
}
