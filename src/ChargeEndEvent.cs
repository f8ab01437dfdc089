/*
 * Ends a charge by an Actor with a Speed value; unlike ChargeStartEvent it carries no Duration.
 */
namespace Pankapu
{
    /// <summary>
    /// Event triggered when chrage stops.
    /// </summary>
    public class ChargeEndEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public ChargeEndEvent()
            : base(EEventType.ChargeEnd)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public Actor Target { get; set; }
        public float Speed { get; set; }
        #endregion
    }
}
