/*
 * Non-instant action that, while running, cancels attack starts by the target actor's weapons when
 * the current combo is flagged LockableByAttack. It registers a Validator-priority AttackStart
 * handler on start and removes it on stop.
 */
using System;
using UnityEngine;

namespace Pankapu
{
    public class LockAttackAction : AbstractAction
    {
        /// <summary>
        /// Leaves Target null; the private setter allows no later assignment.
        /// </summary>
        public LockAttackAction()
        {
        }

        public LockAttackAction(Actor target)
        {
            Target = target;
        }

        public override EActionType Type { get { return EActionType.LockAttack; } }
        public override bool IsInstant { get { return false; } }

        #region Attributes
        public Actor Target { get; private set; }
        #endregion

        protected override void StartImpl()
        {
            base.StartImpl();
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Validator, OnAttackStartEventHandler);
        }
        protected override void StopImpl()
        {
            base.StopImpl();
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Validator, OnAttackStartEventHandler);
        }

        protected void OnAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent attackStartEvent = args.Event as AttackStartEvent;
            // Combos not flagged LockableByAttack pass through, even for the locked actor.
            if (Target == attackStartEvent.Weapon.Owner && attackStartEvent.Weapon.CurrentCombo.LockableByAttack)
            {
                attackStartEvent.IsCancelled = true;
            }
        }
    }
}
