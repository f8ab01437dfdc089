/*
 * Non-instant action that freezes the movement of one game element, not only an actor, while it
 * runs. Start registers a Validator-priority MovementStart handler, stop removes it, and the
 * handler cancels movement starts for that element.
 */
using System;
using UnityEngine;

namespace Pankapu
{
    public class LockMovementAction : AbstractAction
    {
        public LockMovementAction(GameElement target)
        {
            Target = target;
        }

        public override EActionType Type { get { return EActionType.LockMovement; } }
        public override bool IsInstant { get { return false; } }

        #region Attributes
        /// <summary>
        /// The private setter means the element fixed at construction is the only one this lock
        /// ever matches.
        /// </summary>
        public GameElement Target { get; private set; }
        #endregion

        protected override void StartImpl()
        {
            base.StartImpl();
            EventDispatcher.Singleton.addEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Validator, OnMovementStartEventHandler);
        }
        protected override void StopImpl()
        {
            base.StopImpl();
            EventDispatcher.Singleton.removeEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Validator, OnMovementStartEventHandler);
        }

        protected void OnMovementStartEventHandler(PankapuEventArgs args)
        {
            MovementStartEvent movementStartEvent = args.Event as MovementStartEvent;
            if (Target == movementStartEvent.Target)
            {
                movementStartEvent.IsCancelled = true;
            }
        }
    }
}
