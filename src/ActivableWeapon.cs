/*
 * Extends the combo weapon with an on/off activation state driven from three sources: explicit
 * Activate and Desactivate calls, the AttackStart and AttackEnd events, and the colliderActive and
 * colliderInactive animation events received while attacking. Activate and Desactivate only
 * configure and start or stop a WeaponActivationAction. IsActivated itself changes only when a
 * WeaponActivation or WeaponDesactivation event naming this weapon reaches its Indicator handler,
 * which then calls the matching virtual hook for subclasses. The action is created in Awake, so
 * none of these calls can run before Awake.
 */
using UnityEngine;

namespace Pankapu
{
    public abstract class ActivableWeapon : ComboWeapon
    {
        /// <summary>
        /// When true, an AttackStart event for this weapon at Condition priority calls Activate
        /// with its default duration of 0.
        /// </summary>
        public bool ActivateOnAttackStart;

        public bool IsActivated { get; private set; }

        private WeaponActivationAction m_activationAction;

        public const string COLLIDER_ACTIVE = "colliderActive";
        public const string COLLIDER_INACTIVE = "colliderInactive";

        /// <summary>
        /// Reads the Timer of the activation action created in Awake.
        /// </summary>
        public float ActivationTimerProgress
        {
            get
            {
                return m_activationAction.Timer;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            IsActivated = false;

            // One action instance is reused for every activation; Activate reconfigures its
            // Duration each time instead of creating a new action.
            m_activationAction = new WeaponActivationAction();
            m_activationAction.Target = this;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Handlers are registered here and removed in OnDisable with identical event type and
            // priority pairs, so a disabled weapon ignores these events.
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponActivation, EventDispatcher.EPriority.Indicator, OnWeaponActivationEventHander);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponDesactivation, EventDispatcher.EPriority.Indicator, OnWeaponDesactivationEventHander);

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, OnAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, OnAttackEndEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponActivation, EventDispatcher.EPriority.Indicator, OnWeaponActivationEventHander);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponDesactivation, EventDispatcher.EPriority.Indicator, OnWeaponDesactivationEventHander);

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, OnAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, OnAttackEndEventHandler);
        }

        /// <summary>
        /// The duration is set before starting, so each call overrides the previous duration.
        /// </summary>
        public void Activate(float duration = 0)
        {
            m_activationAction.Duration = duration;
            m_activationAction.Start();
        }

        public void Desactivate()
        {
            m_activationAction.Stop();
        }

        private void OnWeaponActivationEventHander(PankapuEventArgs args)
        {
            WeaponActivationEvent e = args.Event as WeaponActivationEvent;
            // Every weapon receives every WeaponActivation event, so the handler filters on the
            // event's Weapon before touching its own state.
            if (e.Weapon == this)
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Indicator:
                        // State is set before the hook, so overrides of onWeaponActivationImpl
                        // already see IsActivated as true.
                        IsActivated = true;
                        onWeaponActivationImpl();
                        break;
                }
            }
        }

        protected virtual void onWeaponActivationImpl()
        {

        }

        private void OnWeaponDesactivationEventHander(PankapuEventArgs args)
        {
            WeaponDesactivationEvent e = args.Event as WeaponDesactivationEvent;
            if (e.Weapon == this)
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Indicator:
                        // State is set before the hook, so overrides of onWeaponDesactivationImpl
                        // already see IsActivated as false.
                        IsActivated = false;
                        onWeaponDesactivationImpl();
                        break;
                }
            }
        }

        protected virtual void onWeaponDesactivationImpl()
        {

        }

        private void OnAttackStartEventHandler(PankapuEventArgs args)
        {
            var e = args.Event as AttackStartEvent;
            if (e.Weapon == this)
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Condition:

                        if (ActivateOnAttackStart)
                        {
                            Activate();
                        }

                        break;
                }
            }
        }

        private void OnAttackEndEventHandler(PankapuEventArgs args)
        {
            var e = args.Event as AttackEndEvent;
            if (e.Weapon == this)
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Condition:

                        // Desactivate is called only when the weapon is active, so an attack that
                        // ended without activating leaves the action alone.
                        if (IsActivated)
                        {
                            Desactivate();
                        }

                        break;
                }
            }
        }

        protected override void onAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e)
        {
            base.onAnimationEvent(trackEntry, e);

            // base.onAnimationEvent runs first, so the combo window handling in ComboWeapon
            // happens before these collider events; outside an attack the collider events are
            // ignored.
            if (IsAttacking)
            {
                switch (e.Data.Name)
                {
                    case COLLIDER_ACTIVE:
                        Activate();
                        break;
                    case COLLIDER_INACTIVE:
                        Desactivate();
                        break;
                }
            }
        }
    }
}
