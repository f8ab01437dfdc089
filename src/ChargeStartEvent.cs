/*
 * Starts a charge for an Actor with a Speed and a Duration; both are plain floats with no checks
 * here, so zero or negative values pass through unchanged.
 */
namespace Pankapu
{
    /// <summary>
    /// Event triggered when charge starts.
    /// </summary>
    public class ChargeStartEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public ChargeStartEvent()
            : base(EEventType.ChargeStart)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public Actor Target { get; set; }
        public float Speed { get; set; }
        public float Duration { get; set; }
        #endregion
    }
}
