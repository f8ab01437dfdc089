/*
 * Instant action that asks an actor to start a jump. Each start builds a fresh JumpStartEvent and
 * copies into it the target and every jump setting: forced hold, an optional height override and
 * the parabola data.
 */
using UnityEngine;

namespace Pankapu
{
    public class JumpStartAction : AbstractAction
    {
        public JumpStartAction() { }
        public JumpStartAction(Actor target)
        {
            Target = target;
        }
        public override EActionType Type { get { return EActionType.JumpStart; } }

        public override bool IsInstant { get { return true; } }
        public Actor Target { get; set; }
        #region Attributes
        public bool ForceHoldJump { get; set; }
        public bool OverrideJumpHeight { get; set; }
        /// <summary>
        /// JumpHeight is always copied; the OverrideJumpHeight flag travels alongside it in the
        /// event.
        /// </summary>
        public float JumpHeight { get; set; }
        public Vector2 ParabolaTopPosition { get; set; }
        public float ParabolaTargetDisplacement { get; set; }
        #endregion
        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            // A new event is built per start, unlike the pooled actions that reuse one event
            // field.
            JumpStartEvent eventStart = new JumpStartEvent();
            eventStart.Target = Target;
            eventStart.ForceHoldJump = ForceHoldJump;
            eventStart.OverrideJumpHeight = OverrideJumpHeight;
            eventStart.JumpHeight = JumpHeight;
            eventStart.ParabolaTopPosition = ParabolaTopPosition;
            eventStart.ParabolaTargetDisplacement = ParabolaTargetDisplacement;
            StartEvents.Add(eventStart);
        }
    }
}
