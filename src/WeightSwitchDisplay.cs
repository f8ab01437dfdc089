/*
 * Mirrors the linked Switch onto two objects, showing BodyOn while Target.IsEnabled is true and
 * BodyOff while it is false. It re-reads the state when enabled and on each SwitchStatusChange
 * event for Target delivered at Display priority.
 */
using UnityEngine;

namespace Pankapu
{
    public class WeightSwitchDisplay : GameElement
    {
        public Switch Target;
        public GameObject BodyOn;
        public GameObject BodyOff;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Syncing on enable covers any state change that happened while no handler was
            // registered.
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
