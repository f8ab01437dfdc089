/*
 * Non-instant action that, while it runs, vetoes non-forced aegis changes of one actor. Starting
 * registers a Validator-priority handler for AegisChangeStart, and stopping removes it. The
 * handler cancels matching events and leaves forced changes and other actors' changes untouched.
 */
using System;
using UnityEngine;

namespace Pankapu
{
    public class LockAegisChangeAction : AbstractAction
    {
        public LockAegisChangeAction(Actor target)
        {
            Target = target;
        }

        public override EActionType Type { get { return EActionType.LockAegisChange; } }
        public override bool IsInstant { get { return false; } }

        #region Attributes
        public Actor Target { get; private set; }
        #endregion

        protected override void StartImpl()
        {
            base.StartImpl();
            EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Validator, OnAegisChangeStartEventHandler);
        }
        protected override void StopImpl()
        {
            base.StopImpl();
            // Must name the same event type, priority and method as the registration, or the
            // handler would stay attached after the lock ends.
            EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeStart, EventDispatcher.EPriority.Validator, OnAegisChangeStartEventHandler);
        }

        protected void OnAegisChangeStartEventHandler(PankapuEventArgs args)
        {
            AegisChangeStartEvent aegisChangeEvent = args.Event as AegisChangeStartEvent;
            if (Target == aegisChangeEvent.Target && aegisChangeEvent.IsForced == false)
            {
                aegisChangeEvent.IsCancelled = true;
            }
        }
    }
}
