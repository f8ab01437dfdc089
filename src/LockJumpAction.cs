/*
 * Non-instant action that keeps one actor from jumping while it runs. Start registers a
 * Validator-priority JumpStart handler, stop removes it, and the handler cancels the target's jump
 * starts.
 */
using System;
using UnityEngine;

namespace Pankapu
{
    public class LockJumpAction : AbstractAction
    {
        public LockJumpAction(Actor target)
        {
            Target = target;
        }

        public override EActionType Type { get { return EActionType.LockJump; } }
        public override bool IsInstant { get { return false; } }

        #region Attributes
        public Actor Target { get; private set; }
        #endregion

        protected override void StartImpl()
        {
            base.StartImpl();
            EventDispatcher.Singleton.addEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Validator, OnJumpStartEventHandler);
        }
        protected override void StopImpl()
        {
            base.StopImpl();
            EventDispatcher.Singleton.removeEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Validator, OnJumpStartEventHandler);
        }

        protected void OnJumpStartEventHandler(PankapuEventArgs args)
        {
            JumpStartEvent jumpStartEvent = args.Event as JumpStartEvent;
            // Only the target's jumps are cancelled; jump starts for other actors pass unchanged.
            if (Target == jumpStartEvent.Target)
            {
                jumpStartEvent.IsCancelled = true;
            }
        }
    }
}
