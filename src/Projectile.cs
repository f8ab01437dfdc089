/*
 * Abstract base for short-lived weapon objects that move under their own time scale, count hits,
 * can be sent back toward another actor, and finish with a single impact. A thrower sets it up,
 * then calls Initialize and StartAttack. Each frame, Run advances the lifetime by the scaled delta
 * and passes that delta to RunImpl until the projectile is disabled. The attack ends once a hit is
 * registered or the lifespan runs out. The AttackEnd event for this weapon reaches
 * OnAttackEndEventHandler, which runs Impact once per launch. Time-scale start and end events
 * addressed to this object push TimeScale into its sprites and animators.
 */
using UnityEngine;
using Pankapu.Helper;
using System;

namespace Pankapu
{
    public abstract class Projectile : HittingWeapon, ITimeScaledGameElement
    {
        // properties
        public int HitCountBeforeImpact = 1;
        /// <summary>
        /// Read by WeaponActivationCollider. When false, a contact is never turned into a send-back
        /// and the projectile simply activates on what it touched.
        /// </summary>
        public bool SendBackAllowed = true;
        /// <summary>
        /// When true, a WeaponHit from another weapon that targets this projectile sets HasHit. The
        /// next Run then ends the attack.
        /// </summary>
        public bool CanBeDestroyedByWeapon = true;
        
        //!\\ unity
        [HeaderAttribute("Projectile")]
        public float LifeSpan;
        /// <summary>
        /// NegativeSprites below are turned on when a time scale starts at 0. They are turned off
        /// when one ends at a non-zero scale.
        /// </summary>
        [HeaderAttribute("TimeScale")]
        public NegativeSprite[] NegativeSprites;
        /// <summary>
        /// Each controller's LinkedActor is set to Owner in Initialize. Its Speed follows TimeScale
        /// on every time-scale start and end.
        /// </summary>
        public AnimatorController[] AnimatorControllers;
        /// <summary>
        /// Skeleton controllers get the same LinkedActor and TimeScale treatment as
        /// AnimatorControllers.
        /// </summary>
        public SkeletonAnimationController[] SkeletonAnimationControllers;
                
        // attributes
        private int m_hitCountBeforeImpact;
        /// <summary>
        /// Guards Impact so impactImpl runs at most once between two calls to Initialize.
        /// </summary>
        private bool m_impactLaunched;
        /// <summary>
        /// True only when LifeSpan is positive. A LifeSpan of 0 or less means the projectile never
        /// expires on time.
        /// </summary>
        private bool m_lifeSpanTimerEnabled;
        /// <summary>
        /// Set by disable. It stops RunImpl and makes a second disable call do nothing.
        /// </summary>
        private bool m_disabled;
        /// <summary>
        /// Created in Awake, initialized in Initialize and uninitialized in Impact. Its Value is
        /// the TimeScale used everywhere in this class.
        /// </summary>
        public TimeScaleValue m_timeScaleValue;
        
        // cache
        public float LifeTimer { get; private set; }
        /// <summary>
        /// Set by the WeaponHit handler and cleared by Initialize. While true, further hits by this
        /// weapon are cancelled, and the next activated Run ends the attack.
        /// </summary>
        public bool HasHit { get; protected set; }
        public override bool IsProjectile { get { return true; } }
        /// <summary>
        /// Filled by ThrowingWeapon.ThrowProjectile and cleared on send-back, so a returned
        /// projectile no longer refers to its thrower.
        /// </summary>
        public ThrowingWeapon SourceWeapon { get; set; }
        /// <summary>
        /// Captured in PhysicRun just before base.PhysicRun, so it holds the position from before
        /// this physics step.
        /// </summary>
        public Vector3 LastFramePosition { get; set; }
        public float TimeScale
        { 
            get 
            { 
                return m_timeScaleValue.Value;
            }
        }
        /// <summary>
        /// Example: Time.deltaTime 0.016 with TimeScale 0.5 gives 0.008. A TimeScale of 0 freezes
        /// both the lifetime and RunImpl movement.
        /// </summary>
        public float ScaledDeltaTime
        { 
            get 
            { 
                return Time.deltaTime * TimeScale;
            }
        }
        
        //////////////////////////
        // MonoBehaviour events //
        //////////////////////////
        
        protected override void Awake()
        {
            base.Awake();
            
            // Built in Awake so it already exists when Initialize calls its Initialize method on
            // every launch.
            m_timeScaleValue = new TimeScaleValue(this);
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            // References are dropped on destroy so the destroyed component keeps no links to
            // controllers or the thrower.
            NegativeSprites = null;
            AnimatorControllers = null;
            SkeletonAnimationControllers = null;
            
            SourceWeapon = null;
        }
        
        ////////////
        // events //
        ////////////
        
        public virtual void Initialize()
        {
            // cutscene
            if (InSceneSingleton<GameManager>.Singleton && (InSceneSingleton<GameManager>.Singleton.PauseEnabled & EPauseType.CutScene) != EPauseType.Undefined)
                AffectedByPause &= ~EPauseType.CutScene;
            
            // controller
            for (int i = 0; i < AnimatorControllers.Length; i++)
                AnimatorControllers[i].LinkedActor = Owner;
            for (int i = 0; i < SkeletonAnimationControllers.Length; i++)
                SkeletonAnimationControllers[i].LinkedActor = Owner;
            
            // attributes
            m_timeScaleValue.Initialize();
            // Resets all per-launch state. ThrowingWeapon reuses pooled instances, so anything not
            // reset here would carry over from the previous flight.
            m_disabled = false;
            HasHit = false;
            // Copies the configured count into a countdown. Each qualifying hit by this weapon
            // decrements it.
            m_hitCountBeforeImpact = HitCountBeforeImpact;
            LifeTimer = 0;
            m_impactLaunched = false;
            // Example: with LifeSpan 2, the attack ends on the first activated Run where LifeTimer
            // exceeds 2.
            m_lifeSpanTimerEnabled = LifeSpan > 0;
        }
        
        /// <summary>
        /// Handlers are added on enable and removed on disable. A pooled projectile that is
        /// reactivated therefore listens again without duplicates.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            
            // listen attack end
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, OnAttackEndEventHandler);
            
            // listen time scale
            EventDispatcher.Singleton.addEventHandler(EEventType.TimeScaleStart, EventDispatcher.EPriority.Condition, onTimeScaleStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.TimeScaleEnd, EventDispatcher.EPriority.Condition, onTimeScaleEndEventHandler);
            
            // listen projectile sendback
            EventDispatcher.Singleton.addEventHandler(EEventType.ProjectileSendBack, EventDispatcher.EPriority.Condition, onProjectileSendbackEventHandler);
            
            // listen weapon hit
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Validator, OnWeaponHitEventHandler);
            // The same handler is registered twice. It branches on args.Priority: the Validator
            // pass may cancel a hit, and the Condition pass applies it.
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, OnWeaponHitEventHandler);
        }
        
        /// <summary>
        /// Mirrors OnEnable exactly. Each handler removed here must use the same event type and
        /// priority it was added with.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            
            // listen attack end
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, OnAttackEndEventHandler);
            
            // listen time scale
            EventDispatcher.Singleton.removeEventHandler(EEventType.TimeScaleStart, EventDispatcher.EPriority.Condition, onTimeScaleStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.TimeScaleEnd, EventDispatcher.EPriority.Condition, onTimeScaleEndEventHandler);
            
            // listen projectile sendBack
            EventDispatcher.Singleton.removeEventHandler(EEventType.ProjectileSendBack, EventDispatcher.EPriority.Condition, onProjectileSendbackEventHandler);
            
            // listen weapon hit
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Validator, OnWeaponHitEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, OnWeaponHitEventHandler);
        }
        
        ////////////////
        // PhysicGame //
        ////////////////
        
        public override bool HasPhysicRun
        { 
            get
            { 
                // Returning true opts the projectile into PhysicRun, which is needed to record
                // LastFramePosition.
                return true; 
            }
        }
        
        public override void PhysicRun()
        {
            LastFramePosition = Position;
            base.PhysicRun();
        }
        
        ////////////
        // Update //
        ////////////
        
        public override void Run()
        {
            base.Run();
            
            // A hit flagged by the WeaponHit handler is turned into the end of the attack here, on
            // the next Run. Impact itself runs later, from the AttackEnd handler.
            if (IsActivated && HasHit)
                EndAttack(false);
            
            // The scaled delta is computed once and used for both the lifetime and RunImpl, so
            // both slow down or freeze together.
            float w = ScaledDeltaTime;
            
            if (IsActivated)
            {
                // LifeTimer advances only while activated, so time spent inactive does not count
                // toward LifeSpan.
                LifeTimer += w;
                
                // The comparison is strict. With LifeSpan 1 and steps of 0.5, LifeTimer reaches
                // 1.0 without ending, and the attack ends at 1.5.
                if (m_lifeSpanTimerEnabled && LifeTimer > LifeSpan)
                    EndAttack(false);
            }
            
            // After disable, base.Run and the timers still run, but the subclass no longer moves
            // the projectile.
            if (m_disabled)
                return;
            
            RunImpl(w);
        }
        
        /// <summary>
        /// Receives the scaled delta, so subclass motion obeys this projectile's TimeScale.
        /// </summary>
        public abstract void RunImpl(float deltaTime);
        
        ////////////
        // Impact //
        ////////////
        
        private void Impact()
        {
            // A second AttackEnd for the same launch returns here, so impactImpl never repeats
            // until Initialize resets the flag.
            if (m_impactLaunched)
                return;
            
            // The time scale is released before the impact runs.
            m_timeScaleValue.Uninitialize();
            
            m_impactLaunched = true;
            // The flag is set even when the object is inactive, so an inactive projectile skips
            // impactImpl for the rest of this launch.
            if (gameObject.activeSelf)
                impactImpl();
        }
        
        /// <summary>
        /// Subclass impact behaviour. It runs only once per launch and only on an active object.
        /// </summary>
        protected abstract void impactImpl();
        
        /// <summary>
        /// Hides the projectile at once but deactivates it only one second later. A second call
        /// does nothing.
        /// </summary>
        protected void disable()
        {
            if (m_disabled)
                return;
            
            // Ends the attack before setting m_disabled, so the normal AttackEnd path and Impact
            // still run.
            EndAttack(false);
            
            m_disabled = true;
            
            // render invisible
            Position += Vector3.up * 10000 + Vector3.left * 10000;
            
            // postpone disable for 1s to avoid double event on inverted projectile
            Invoke("disableGameObject", 1);
        }
        
        /// <summary>
        /// Reached only through Invoke by its string name, so renaming this method stops the
        /// delayed deactivation.
        /// </summary>
        private void disableGameObject()
        {
            gameObject.SetActive(false);
        }
        
        ///////////////
        // SendBack  //
        ///////////////
        
        /// do not subscribe to AttackEnd because is weapon use it to activate himself again
        public void SendBack(Actor newSender, Vector3 normal)
        {
            // reset source weapon (inverse projectile is disconnect to weapons)
            SourceWeapon = null;
            // reset sender (because the projectile colliders has change)
            Owner = newSender;
            
            // Owner and SourceWeapon are replaced before sendBackImpl, so the subclass already
            // sees the new sender.
            sendBackImpl(normal);
        }
        
        /// <summary>
        /// The default does nothing. Subclasses override it to change direction or speed using the
        /// given normal.
        /// </summary>
        protected virtual void sendBackImpl(Vector3 normal) { }
        
        ///////////////////////////
        // Projectile Avec VS    //
        // RoomTimeScaleManager  //
        ///////////////////////////
        
        protected virtual void onTimeScaleStartImpl()
        {
            // A scale of 0 at start shows the negative sprites.
            if (TimeScale == 0)
            {
                for (int i = 0; i < NegativeSprites.Length; i++)
                    NegativeSprites[i].enabled = true;
            }
        
            // Animator speeds always follow the current TimeScale, whether the object is frozen or
            // not.
            for (int i = 0; i < AnimatorControllers.Length; i++)
                AnimatorControllers[i].Speed = TimeScale;
            
            for (int i = 0; i < SkeletonAnimationControllers.Length; i++)
                SkeletonAnimationControllers[i].TimeScale = TimeScale;
        }
        
        protected virtual void onTimeScaleEndImpl()
        {
            // The negative sprites are hidden only if the scale is non-zero when the time scale
            // ends. They stay visible if it is still 0.
            if (TimeScale != 0)
            {
                for (int i = 0; i < NegativeSprites.Length; i++)
                        NegativeSprites[i].enabled = false;   
            }
        
            for (int i = 0; i < AnimatorControllers.Length; i++)
                AnimatorControllers[i].Speed = TimeScale;
            
            for (int i = 0; i < SkeletonAnimationControllers.Length; i++)
                SkeletonAnimationControllers[i].TimeScale = TimeScale;
        }
        
        /////////////////////////
        // EventDispatcher     //
        /////////////////////////
        
        // Action manipulation
        private void OnAttackEndEventHandler(PankapuEventArgs args)
        {
            // The dispatcher delivers AttackEnd for every weapon. Only the event whose Weapon is
            // this projectile triggers Impact.
            AttackEndEvent e = args.Event as AttackEndEvent;
            
            // controle weapon
            if (e.Weapon != this)
                return;
            
            Impact();
        }
        
        private void onProjectileSendbackEventHandler(PankapuEventArgs args)
        {
            ProjectileSendBackEvent e = args.Event as ProjectileSendBackEvent;
            
            // controle weapon
            if (e.Weapon != this)
                return;
            
            Vector3 normal;
            // Owner is still the original sender here, because SendBack replaces it only
            // afterwards. The normal points from the projectile to the owner's main hit collider
            // centre, or to its position when there is no such collider.
            if (e.SendBackToSender && Owner)
            {
                ActorCollider ownerCollider = Owner.MainWeaponHitCollider;
                Vector3 position = ownerCollider ? ownerCollider.Bounds.center : Owner.Position;
                
                normal = (position - Position).normalized;
            }
            else
            {
                // Otherwise the normal points horizontally away from the send-back source.
                // Example: projectile at x=5 and source at x=3 gives Vector3.right.
                normal = Position.x > e.SendBackSource.Position.x ? Vector3.right : Vector3.left;
            }
            // The source becomes the new Owner, so the returned projectile now fights on its side.
            SendBack(e.SendBackSource, normal);
        }
        
        ///////////////////////////
        // Projectile Avec VS    //
        // RoomTimeScaleManager  //
        ///////////////////////////
        
        private void onTimeScaleStartEventHandler(PankapuEventArgs args)
        {
            // Only events whose Target equals this projectile go on. Every time-scaled element
            // receives these broadcasts.
            TimeScaleStartEvent e = args.Event as TimeScaleStartEvent;
            
            // control scope
            if (! Equals(e.Target))
                return;
            
            onTimeScaleStartImpl();
        }
        
        private void onTimeScaleEndEventHandler(PankapuEventArgs args)
        {
            TimeScaleEndEvent e = args.Event as TimeScaleEndEvent;
            
            // control scope
            if (! Equals(e.Target))
                return;
            
            onTimeScaleEndImpl();
        }
     
     
        // Combat system
        private void OnWeaponHitEventHandler(PankapuEventArgs args)
        {
            // The same handler is reached at both Validator and Condition priority. The switch
            // keeps cancellation separate from effects.
            WeaponHitEvent e = args.Event as WeaponHitEvent;
            
            switch (args.Priority)
            {
            case EventDispatcher.EPriority.Validator:
                
                if (e.Weapon == this)
                {
                    // A frozen projectile (TimeScale 0) or one that has already hit cannot land
                    // further hits.
                    if (TimeScale == 0 || HasHit)
                        e.IsCancelled = true;
                }
                
                break;
            
            case EventDispatcher.EPriority.Condition:
                
                if (e.Weapon == this)
                {
                    if (e.SendBack)
                    {
                        // A send-back hit hands the projectile to the source actor instead of
                        // counting toward the hit countdown.
                        e.SendBackSource.SendBackProjectile(this, e.SendBackToSender);
                    }
                    else if (! HasHit && e.WeaponHitType != EWeaponHitType.Projectile)
                    {
                        // Pre-decrement. With HitCountBeforeImpact 3, successive hits leave 2, 1
                        // and 0, and HasHit becomes true on the third. Hits of type Projectile
                        // never count.
                        HasHit = (--m_hitCountBeforeImpact) == 0;
                    }
                }
                else if (e.Target == this && CanBeDestroyedByWeapon)
                {
                    // Being struck by another weapon ends this projectile on its next activated
                    // Run.
                    HasHit = true;
                }
                
                break;
            }
        }
    }
}
