/*
 * A sealed on/off switch whose state changes through the event dispatcher. SendStatusChangeAction
 * starts a pooled SwitchStatusChangeAction that carries the wanted status. The switch listens for
 * SwitchStatusChange at two priorities with one handler: at Validator it cancels requests that
 * change nothing, and at Indicator it stores the new status. When EnabledDuration is positive, Run
 * asks for a switch-off once the switch has been on that long.
 */
using UnityEngine;

namespace Pankapu
{
    /// <summary>
    /// An abstract Switch that enabled another element.  The element is not cached, 
    /// but instead communication is done via sending an event to the dispatcher
    /// </summary>
    public sealed class Switch : GameElement
    {
        public float EnabledDuration;
        public bool AllowMultipleEnabled;
        private bool m_isEnabled;
        private float m_enabledTimer;

        /// <summary>
        /// Gets a value indicating whether this <see cref="Switch"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if is enabled; otherwise, <c>false</c>.</value>
        public bool IsEnabled
        {
            get
            {
                return m_isEnabled;
            }
            // Setting true, even when it is already true, restarts the auto-off timer, so an
            // accepted repeat enable extends the on time.
            set
            {
                m_isEnabled = value;
                if (m_isEnabled)
                {
                    m_enabledTimer = 0.0f;
                }
            }
        }

        public void SendStatusChangeAction(bool status)
        {
            SwitchStatusChangeAction action = ActionPool<SwitchStatusChangeAction>.GetAction();
            action.Status = status;
            action.Target = this;
            action.Start();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EventDispatcher.Singleton.addEventHandler(EEventType.SwitchStatusChange, EventDispatcher.EPriority.Validator, onSwitchStatusChangeEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.SwitchStatusChange, EventDispatcher.EPriority.Indicator, onSwitchStatusChangeEventHandler);
           
        } 
        
        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.SwitchStatusChange, EventDispatcher.EPriority.Validator, onSwitchStatusChangeEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.SwitchStatusChange, EventDispatcher.EPriority.Indicator, onSwitchStatusChangeEventHandler);
        }


        public override void Run()
        {
            base.Run();
            // A zero or negative EnabledDuration keeps the switch on until something else turns it
            // off. Example: with EnabledDuration 2, the off request goes out on the first Run
            // where the timer reaches 2 s, and again on each later Run until IsEnabled becomes
            // false.
            if (IsEnabled &&
                EnabledDuration > 0.0f)
            {
                m_enabledTimer += Time.deltaTime;
                if (m_enabledTimer >= EnabledDuration)
                {
                    SendStatusChangeAction(false);
                }
            }
        }

        private void onSwitchStatusChangeEventHandler(PankapuEventArgs args)
        {
            SwitchStatusChangeEvent switchChangeEvent = args.Event as SwitchStatusChangeEvent;
            if (switchChangeEvent.Target == this)
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Validator:
                        // A request is cancelled when it would change nothing: off while already
                        // off, or on while already on. With AllowMultipleEnabled the repeat on
                        // passes instead and restarts the timer.
                        if (switchChangeEvent.NewStatus == IsEnabled && 
                            (!switchChangeEvent.NewStatus || !AllowMultipleEnabled))
                        {
                            switchChangeEvent.IsCancelled = true;
                        }
                        break;
                    case EventDispatcher.EPriority.Indicator:
                        IsEnabled = switchChangeEvent.NewStatus;
                        break;
                }
            }
        }
    }
}
