/*
 * Instant action announcing that a nebula of a given group was caught. The group is fixed at
 * construction and copied into a new NebulaCatchEvent on each start.
 */
using UnityEngine;

namespace Pankapu
{
    public class NebulaCatchAction : AbstractAction
    {
        public NebulaCatchAction(NebulaData.ENabulaGroup nebulaGroup)
        {
            NebulaGroup = nebulaGroup;
        }

        public override EActionType Type { get { return EActionType.NebulaCatch; } }

        public override bool IsInstant { get { return true; } }

        /// <summary>
        /// The private setter leaves the constructor as the only place the group is set.
        /// </summary>
        public NebulaData.ENabulaGroup NebulaGroup { get; private set; }

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            NebulaCatchEvent eventStart = new NebulaCatchEvent();
            eventStart.NebulaGroup = NebulaGroup;
            StartEvents.Add(eventStart);
        }
    }
}
