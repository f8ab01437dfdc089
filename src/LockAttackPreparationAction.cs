/*
 * Non-instant action that, between its start and stop, cancels every attack-preparation start
 * whose weapon belongs to the target actor. It does this through an AttackPreparationStart
 * handler, registered at Validator priority on start and removed on stop.
 */
using System;
using UnityEngine;

namespace Pankapu
{
    public class LockAttackPreparationAction : AbstractAction
    {
        /// <summary>
        /// Leaves Target null; the private setter allows no later assignment.
        /// </summary>
        public LockAttackPreparationAction()
        {
        }

        public LockAttackPreparationAction(Actor target)
        {
            Target = target;
        }

        public override EActionType Type { get { return EActionType.LockAttackPreparation; } }
        public override bool IsInstant { get { return false; } }

        #region Attributes
        public Actor Target { get; private set; }
        #endregion

        protected override void StartImpl()
        {
            base.StartImpl();
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Validator, OnAttackPreparationStartEventHandler);
        }
        protected override void StopImpl()
        {
            base.StopImpl();
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Validator, OnAttackPreparationStartEventHandler);
        }

        protected void OnAttackPreparationStartEventHandler(PankapuEventArgs args)
        {
            AttackPreparationStartEvent attackPreparationStartEvent = args.Event as AttackPreparationStartEvent;
            // Unlike the attack lock, there is no combo check here, so every preparation by the
            // target's weapon is cancelled.
            if (Target == attackPreparationStartEvent.Weapon.Owner)
            {
                attackPreparationStartEvent.IsCancelled = true;
            }
        }
    }
}
