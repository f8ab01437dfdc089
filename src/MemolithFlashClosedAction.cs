/*
 * Instant action with no data that adds a new MemolithFlashClosedEvent to its start events each
 * time it starts.
 */
using System;
using UnityEngine;

namespace Pankapu
{
    public class MemolithFlashClosedAction : AbstractAction
    {
        public MemolithFlashClosedAction() { }

        public override EActionType Type { get { return EActionType.MemolithFlashClosed; } }

        public override bool IsInstant { get { return true; } }

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            MemolithFlashClosedEvent eventStart = new MemolithFlashClosedEvent();
            StartEvents.Add(eventStart);
        }
    }
}
