/*
 * Non-instant action that keeps one actor from blocking while it runs. Start registers a
 * Validator-priority BlockStart handler, stop removes it, and the handler cancels any block start
 * whose actor is the target.
 */
using System;
using UnityEngine;

namespace Pankapu
{
    public class LockBlockAction : AbstractAction
    {
        public LockBlockAction(Actor target)
        {
            Target = target;
        }

        public override EActionType Type { get { return EActionType.LockBlock; } }
        public override bool IsInstant { get { return false; } }

        #region Attributes
        public Actor Target { get; private set; }
        #endregion

        protected override void StartImpl()
        {
            base.StartImpl();
            EventDispatcher.Singleton.addEventHandler(EEventType.BlockStart, EventDispatcher.EPriority.Validator, OnBlockStartEventHandler);
        }
        protected override void StopImpl()
        {
            base.StopImpl();
            // Removal must mirror the registration's event type, priority and method exactly, or
            // the handler would outlive the action.
            EventDispatcher.Singleton.removeEventHandler(EEventType.BlockStart, EventDispatcher.EPriority.Validator, OnBlockStartEventHandler);
        }

        protected void OnBlockStartEventHandler(PankapuEventArgs args)
        {
            BlockStartEvent blockStartEvent = args.Event as BlockStartEvent;
            if (Target == blockStartEvent.Actor)
            {
                blockStartEvent.IsCancelled = true;
            }
        }
    }
}
