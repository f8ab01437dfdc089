/*
 * Instant action with no data that adds a new LevelStartEvent to its start events each time it
 * starts.
 */
using UnityEngine;

namespace Pankapu
{
    public class LevelStartAction : AbstractAction
    {
        public LevelStartAction() { }

        public override EActionType Type { get { return EActionType.LevelStart; } }

        public override bool IsInstant { get { return true; } }

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            // A fresh event is built on each start, since this action is not pooled.
            LevelStartEvent eventStart = new LevelStartEvent();
            StartEvents.Add(eventStart);
        }
    }
}
