/*
 * Instant action announcing that one level of a chapter is unlocked. On each start it copies
 * Chapter and Level into a new LevelUnlockEvent.
 */
using UnityEngine;

namespace Pankapu
{
    public class LevelUnlockAction : AbstractAction
    {
        public LevelUnlockAction() { }

        public override EActionType Type { get { return EActionType.LevelUnlock; } }

        public override bool IsInstant { get { return true; } }

        /// <summary>
        /// Both default to 0 when not set, since no constructor or reset assigns them.
        /// </summary>
        public int Chapter { get; set; }
        public int Level { get; set; }

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            LevelUnlockEvent eventStart = new LevelUnlockEvent();
            eventStart.Chapter = Chapter;
            eventStart.Level = Level;
            StartEvents.Add(eventStart);
        }
    }
}
