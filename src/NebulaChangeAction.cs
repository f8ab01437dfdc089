/*
 * Instant action requesting a nebula switch for one aegis type. On each start it copies both
 * constructor arguments into a new NebulaChangeEvent.
 */
using UnityEngine;

namespace Pankapu
{
    public class NebulaChangeAction : AbstractAction
    {
        public NebulaChangeAction(EAegisType aegis, NebulaData nebula)
        {
            Aegis = aegis;
            Nebula = nebula;
        }

        public override EActionType Type { get { return EActionType.NebulaChange; } }

        public override bool IsInstant { get { return true; } }

        /// <summary>
        /// Both are fixed by the constructor, and their private setters allow no later change.
        /// </summary>
        public EAegisType Aegis { get; private set; }
        public NebulaData Nebula { get; private set; }

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            NebulaChangeEvent eventStart = new NebulaChangeEvent();
            eventStart.Aegis = Aegis;
            // The Nebula property is copied into the event's NewNebula field.
            eventStart.NewNebula = Nebula;
            StartEvents.Add(eventStart);
        }
    }
}
