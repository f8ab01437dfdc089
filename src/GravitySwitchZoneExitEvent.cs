/*
 * Event sent when a grounded element leaves a gravity switch zone; the constructor fixes its type,
 * and the sender sets the element and the zone.
 */
namespace Pankapu
{
    /// <summary>
    /// Target leaves a gravity switch zone.
    /// </summary>
    public class GravitySwitchZoneExitEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public GravitySwitchZoneExitEvent()
            : base(EEventType.GravitySwitchZoneExit)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public IGroundedGameElement Target { get; set; }
        /// <summary>
        /// The zone being left, matching the one named in the earlier enter event.
        /// </summary>
        public GravitySwitchZone Source { get; set; }
        #endregion
    }
}
