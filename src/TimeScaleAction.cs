/*
 * Timed action that publishes a time-scale change on a target. Starting emits a start event
 * carrying Target and Modifier. Stopping emits a matching end event with the same pair.
 */
using UnityEngine;

namespace Pankapu
{
    public class TimeScaleAction : TimedAction
    {
        #region public properties
        public override EActionType Type { get { return EActionType.TimeScale; } }
        public ITimeScaledGameElement Target { get; set; }
        public float Modifier { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Resets to a null target and a zero modifier. Both events copy these values when they are
        /// built, so Target and Modifier must be set before start and must still hold the same
        /// values when stop events are created.
        /// </summary>
        public override void InitializeVars()
        {
            this.Target = null;
            this.Modifier = 0;
        }
        #endregion

        #region Protected Methods
        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            TimeScaleStartEvent timeScaleEvent = new TimeScaleStartEvent();
            timeScaleEvent.Target = this.Target;
            timeScaleEvent.Modifier = this.Modifier;
            this.StartEvents.Add(timeScaleEvent);
        }

        protected override void CreateStopEvents()
        {
            base.CreateStopEvents();
            TimeScaleEndEvent timeScaleEvent = new TimeScaleEndEvent();
            timeScaleEvent.Target = this.Target;
            timeScaleEvent.Modifier = this.Modifier;
            this.StopEvents.Add(timeScaleEvent);
        }
        #endregion
    }
}
