/*
 * Sword thrown outward along local x and pulled back, driven by per-frame timers in Run.
 * AttackStart for this weapon arms a launch delay. After the delay, the sprites appear and the
 * Loop animation starts. The sword then eases out to AttackRange over half of AttackDuration and
 * eases back over the other half. A blocked hit on the way out turns it back early at a linear,
 * faster pace. AttackEnd stops both timers and plays FadeOut. The WeaponHit listener is registered
 * only between this weapon's AttackStart and AttackEnd.
 */
namespace Pankapu
{
    public class BraverySwordThrow : HittingWeapon
    {
        public UnityEngine.Animator Animator;
        public UnityEngine.SpriteRenderer[] Renderers;

        /// <summary>
        /// AttackDuration covers the full out-and-back trip; AttackRange is the furthest local x
        /// offset reached.
        /// </summary>
        public float AttackDuration = 1f;
        public float AttackRange = 6f;

        /// <summary>
        /// Delay between attack start and the sword appearing and moving.
        /// </summary>
        private bool m_launchTimerEnabled;
        private float m_launchTimer;
        public float LaunchTimerDuration = 0.13f;

        /// <summary>
        /// Local x recorded in Awake; every tween position is an offset from it.
        /// </summary>
        private float m_startPosition;

        /// <summary>
        /// While set, Run advances the tween and moves the sword.
        /// </summary>
        private bool m_attackTimerEnabled;
        /// <summary>
        /// Tween state handed to Helper.Math.Ease as time, start value, change and duration;
        /// m_currentTweenValue is the resulting fraction of AttackRange.
        /// </summary>
        private float m_tweenTimer;
        private float m_startTweenValue;
        private float m_tweenModifier;
        private float m_currentTweenValue;
        private float m_tweenDuration;
        /// <summary>
        /// m_goBack marks the return leg; m_goBackBlocked marks a return caused by a block.
        /// </summary>
        private bool m_goBack;
        private bool m_goBackBlocked;

        #region UnityMethods

        protected override void Awake()
        {
            base.Awake();
            // Must run before any attack, because positions are computed from this resting x.
            this.m_startPosition = this.LocalPosition.x;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.Animator = null;
            this.Renderers = null;
        }
        #endregion

        protected override void OnEnable()
        {
            base.OnEnable();
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, this.OnAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, this.OnAttackEndEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, this.OnAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, this.OnAttackEndEventHandler);
        }

        public override void Run()
        {
            base.Run();

            if (this.m_launchTimerEnabled)
            {
                this.m_launchTimer += UnityEngine.Time.deltaTime;

                // Once the delay passes, the launch phase hands over to the attack tween,
                // restarting its timer from 0.
                if (this.m_launchTimer > this.LaunchTimerDuration)
                {
                    this.m_launchTimerEnabled = false;
                    this.RenderersEnabled = true;
                    this.m_attackTimerEnabled = true;
                    this.m_tweenTimer = 0;
                    // Loop is restarted from its first frame on all layers.
                    this.Animator.Play("Loop", -1, 0);
                    this.Activate(0);
                }
            }

            if (this.m_attackTimerEnabled)
            {
                this.m_tweenTimer += UnityEngine.Time.deltaTime;
                // Outward leg uses quadratic ease-in-out, a normal return uses quadratic ease-out,
                // and a blocked return moves linearly.
                this.m_currentTweenValue = Helper.Math.Ease(this.m_goBack ? (this.m_goBackBlocked ? Helper.Math.EEasingType.LINEAR : Helper.Math.EEasingType.QUADRATIC_EASEOUT) : Helper.Math.EEasingType.QUADRATIC_EASEIN_OUT, this.m_tweenTimer, this.m_startTweenValue, this.m_tweenModifier, this.m_tweenDuration);

                // Only x moves; for example, a tween value of 0.5 with range 6 puts the sword 3
                // units past its start.
                this.LocalPosition = new UnityEngine.Vector3(this.m_startPosition + this.m_currentTweenValue * this.AttackRange, this.LocalPosition.y, this.LocalPosition.z);

                // When a leg's time runs out, the outward leg turns into the return leg, and the
                // return leg finishes the attack.
                if (this.m_tweenTimer > this.m_tweenDuration)
                {
                    if (this.m_goBack)
                    {
                        this.RenderersEnabled = false;
                        this.m_attackTimerEnabled = false;

                        // Guarded because the attack may already have ended through AttackEnd.
                        if (this.IsAttacking)
                        {
                            this.EndAttack();
                        }
                    }
                    // 1st part
                    else
                    {
                        // Return leg runs from wherever the outward tween stopped back to 0, over
                        // half of AttackDuration.
                        this.m_goBack = true;
                        this.m_tweenTimer = 0;
                        this.m_startTweenValue = this.m_currentTweenValue;
                        this.m_tweenModifier = -this.m_currentTweenValue;
                        this.m_tweenDuration = this.AttackDuration / 2;
                    }
                }
            }
        }

        private void OnAttackStartEventHandler(PankapuEventArgs args)
        {
            var @event = args.Event as AttackStartEvent;

            if (@event.Weapon == this)
            {
                this.m_goBack = false;
                this.m_goBackBlocked = false;

                this.m_launchTimerEnabled = true;
                this.m_launchTimer = 0;

                this.m_startTweenValue = 0;
                this.m_tweenModifier = 1;
                this.m_tweenDuration = this.AttackDuration / 2;

                // Registered only for this weapon's attack; OnAttackEndEventHandler removes it.
                EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, this.OnWeaponHitEventHandler);
            }
        }

        private void OnAttackEndEventHandler(PankapuEventArgs args)
        {
            var @event = args.Event as AttackEndEvent;

            if (@event.Weapon == this)
            {
                EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, this.OnWeaponHitEventHandler);

                // FadeOut plays only if the sword was still launching or flying; after a completed
                // return both timers are already off.
                if (this.m_attackTimerEnabled || this.m_launchTimerEnabled)
                {
                    this.m_launchTimerEnabled = false;
                    this.m_attackTimerEnabled = false;

                    this.Animator.Play("FadeOut", -1, 0);
                }
            }
        }

        private void OnWeaponHitEventHandler(PankapuEventArgs args)
        {
            var @event = args.Event as WeaponHitEvent;

            // The !m_goBack test means only a block during the outward leg reverses the sword.
            if (@event.Weapon == this && @event.IsBlocked && !this.m_goBack)
            {
                this.m_goBack = true;
                this.m_goBackBlocked = true;
                this.m_tweenTimer = 0;
                this.m_startTweenValue = m_currentTweenValue;
                this.m_tweenModifier = -this.m_currentTweenValue;
                // Return time is distance over three times normal speed, which equals value ×
                // AttackDuration / 3; for example, value 0.5, range 6 and duration 1 give 3 / 18 ≈
                // 0.167.
                this.m_tweenDuration = this.m_currentTweenValue * this.AttackRange / (this.AttackRange / this.AttackDuration * 3);
            }
        }

        private bool RenderersEnabled
        {
            set
            {
                // Applies the same enabled state to every sprite renderer in Renderers.
                for (int index = 0; index < this.Renderers.Length; index++)
                {
                    this.Renderers[index].enabled = value;
                }
            }
        }

        /// <summary>
        /// Hides all sword sprites without touching the timers.
        /// </summary>
        public void DisableRenderers()
        {
            this.RenderersEnabled = false;
        }
    }
}
