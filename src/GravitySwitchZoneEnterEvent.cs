/*
 * Event sent when a grounded element enters a gravity switch zone; the constructor fixes its type,
 * and the sender sets the element and the zone.
 */
namespace Pankapu
{
    /// <summary>
    /// Target enters a gravity switch zone.
    /// </summary>
    public class GravitySwitchZoneEnterEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public GravitySwitchZoneEnterEvent()
            : base(EEventType.GravitySwitchZoneEnter)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public IGroundedGameElement Target { get; set; }
        /// <summary>
        /// The zone entered; the matching exit event carries the same kind of reference.
        /// </summary>
        public GravitySwitchZone Source { get; set; }
        #endregion
    }
}
