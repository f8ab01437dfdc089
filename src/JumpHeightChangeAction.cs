/*
 * Timed action that marks a jump-height change for a grounded target. Starting it adds a start
 * event carrying the target and modifier, and stopping it adds an end event carrying the same two
 * values.
 */
using UnityEngine;

namespace Pankapu
{
    public class JumpHeightChangeAction : TimedAction
    {
        /// <summary>
        /// Both events are created once per instance and refilled on every start or stop, so a
        /// reused instance sends the same event objects each time.
        /// </summary>
        JumpHeightChangeStartEvent m_startEvent = new JumpHeightChangeStartEvent();
        JumpHeightChangeEndEvent m_endEvent = new JumpHeightChangeEndEvent();

        public override EActionType Type { get { return EActionType.JumpHeightChange; } }
        public IGroundedGameElement Target { get; set; }

        public float Modifier { get; set; }

        /// <summary>
        /// Resets to no target and a zero modifier.
        /// </summary>
        public override void InitializeVars()
        {
            Target = null;
            Modifier = 0.0f;
        }

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();

            m_startEvent.Target = Target;
            m_startEvent.Modifier = Modifier;
            StartEvents.Add(m_startEvent);
        }
        protected override void CreateStopEvents()
        {
            base.CreateStopEvents();

            m_endEvent.Target = Target;
            m_endEvent.Modifier = Modifier;
            StopEvents.Add(m_endEvent);
        }
    }
}
