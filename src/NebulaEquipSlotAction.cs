/*
 * Instant action that puts a nebula into a numbered slot. On each start it copies the slot and
 * nebula into a new NebulaEquipSlotEvent.
 */
using UnityEngine;

namespace Pankapu
{
    public class NebulaEquipSlotAction : AbstractAction
    {
        public NebulaEquipSlotAction(int slot, NebulaData nebula)
        {
            Slot = slot;
            Nebula = nebula;
        }

        public override EActionType Type { get { return EActionType.NebulaEquipSlot; } }

        public override bool IsInstant { get { return true; } }

        /// <summary>
        /// Slot stays publicly settable after construction, while Nebula can only come from the
        /// constructor.
        /// </summary>
        public int Slot { get; set; }
        public NebulaData Nebula { get; private set; }

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            NebulaEquipSlotEvent eventStart = new NebulaEquipSlotEvent();
            eventStart.Slot = Slot;
            eventStart.Nebula = Nebula;
            StartEvents.Add(eventStart);
        }
    }
}
