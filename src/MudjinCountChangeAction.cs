/*
 * Instant action requesting a change to a chapter's mudjin count. On each start it copies the
 * modifier, operation type and chapter into a new MudjinCountChangeEvent.
 */
using UnityEngine;


namespace Pankapu
{
    public class MudjinCountChangeAction : AbstractAction
    {
        public MudjinCountChangeAction() { }

        public override EActionType Type { get { return EActionType.MudjinCountChange; } }

        public override bool IsInstant { get { return true; } }

        /// <summary>
        /// All three default to their type's zero value unless set before starting.
        /// </summary>
        public int Modifier { get; set; }
        public EOperationType Operation { get; set; }
        public int Chapter { get; set; }

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            MudjinCountChangeEvent eventStart = new MudjinCountChangeEvent();
            eventStart.Modifier = Modifier;
            eventStart.Operation = Operation;
            eventStart.Chapter = Chapter;
            StartEvents.Add(eventStart);
        }
    }
}
