/*
 * Keeps BodyOn active while the linked Switch is enabled and BodyOff active otherwise. It
 * refreshes when enabled and whenever a SwitchStatusChange event naming Target arrives at Display
 * priority; events for other switches are ignored.
 */
using UnityEngine;

namespace Pankapu
{
    public class ArrowSwitchDisplay : GameElement
    {
        public Switch Target;
        public GameObject BodyOn;
        public GameObject BodyOff;

        protected override void OnEnable()
        {
            base.OnEnable();
            // The state is read before subscribing so the visuals match a switch that changed
            // while this component was disabled.
            updateDisplay();
            EventDispatcher.Singleton.addEventHandler(EEventType.SwitchStatusChange, EventDispatcher.EPriority.Display, onSwitchStatusChangeEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.SwitchStatusChange, EventDispatcher.EPriority.Display, onSwitchStatusChangeEventHandler);
        }

        private void onSwitchStatusChangeEventHandler(PankapuEventArgs args)
        {
            if ((args.Event as SwitchStatusChangeEvent).Target == Target)
            {
                updateDisplay();
            }
        }

        private void updateDisplay()
        {
            BodyOn.SetActive(Target.IsEnabled);
            BodyOff.SetActive(!Target.IsEnabled);
        }
    }
}
