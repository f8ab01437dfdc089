/*
 * Event data tagged EEventType.NebulaEquipSlot; Slot is a plain int index, and Nebula is the
 * NebulaData placed in that slot.
 */
namespace Pankapu
{
    /// <summary>
    /// Nebula is equipped in Slot.
    /// </summary>
    public class NebulaEquipSlotEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public NebulaEquipSlotEvent()
            : base(EEventType.NebulaEquipSlot)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public int Slot { get; set; }
        public NebulaData Nebula { get; set; }
        #endregion
    }
}
