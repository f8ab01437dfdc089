/*
 * Drives the linked Switch from how many grounded elements are inside this trigger. Elements are
 * tracked in a set on entry and dropped on exit. The count moves when a tracked element enters or
 * leaves while grounded, or lands or takes off while inside. Each change of the count sends a
 * request: on while the count is above zero, and off at zero unless StayEnabled.
 */
using UnityEngine;
using Pankapu.Helper;
using System.Collections.Generic;

namespace Pankapu
{
    /// <summary>
    /// The switch turns on when a grounded object is above it
    /// </summary>
    public class WeightSwitch : GameElement
    {
        public Switch Target;
        public bool StayEnabled;

        private int m_groundGameElementsCount;
        private HashSet<IGroundedGameElement> m_gameElementsInside = new HashSet<IGroundedGameElement>();

        public int GroundGameElementsCount
        {
            get
            {
                return m_groundGameElementsCount;
            }
            set
            {
                m_groundGameElementsCount = value;
                bool status = m_groundGameElementsCount > 0;
                // With StayEnabled the off request is never sent, so the switch stays on after the
                // last element leaves. Every increment also resends on, which the Switch cancels
                // unless it allows multiple enables.
                if (status || !StayEnabled)
                {
                    Target.SendStatusChangeAction(status);
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, onGroundChangeEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, onGroundChangeEventHandler);
        }

        private void OnTriggerEnter2D(Collider2D collider)
        {
            if (!triggerEnterEnabled)
            {
                return;
            }

            IGroundedGameElement groundElement;
            // The set rejects an element it already tracks, so a repeat enter is not counted
            // again. An element that enters airborne is tracked but counted only once it lands.
            if (ColliderUtils.TryGetPositionCollider<IGroundedGameElement>(collider, out groundElement) &&
                m_gameElementsInside.Add(groundElement) &&
                groundElement.IsGrounded)
            {
                ++GroundGameElementsCount;
            }
        }

        private void OnTriggerExit2D(Collider2D collider)
        {
            if (!triggerExitEnabled)
            {
                return;
            }

            IGroundedGameElement groundElement;
            // The count drops only for an element that was tracked and is still grounded, which
            // matches when it was counted. Example: two grounded crates give 2; one leaves, giving
            // 1 and resending on; the other leaves, giving 0 and sending off.
            if (ColliderUtils.TryGetPositionCollider<IGroundedGameElement>(collider, out groundElement) &&
                m_gameElementsInside.Remove(groundElement) &&
                groundElement.IsGrounded)
            {
                --GroundGameElementsCount;
            }
        }

        private void onGroundChangeEventHandler(PankapuEventArgs args)
        {
            GroundChangeEvent groundEvent = args.Event as GroundChangeEvent;
            if (m_gameElementsInside.Contains(groundEvent.Target))
            {
                if (groundEvent.PreviousGround == null &&
                    groundEvent.NewGround != null)
                {
                    ++GroundGameElementsCount;
                }
                else if (groundEvent.PreviousGround != null &&
                    groundEvent.NewGround == null)
                {
                    --GroundGameElementsCount;
                }
            }
        }
    }
}
