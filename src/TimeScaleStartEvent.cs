/*
 * Data-only event typed TimeScaleStart; its fields match TimeScaleEndEvent's, so one Target and
 * Modifier can describe both a modifier's start and its end.
 */
namespace Pankapu
{
    /// <summary>
    /// Time scale Modifier applies to Target.
    /// </summary>
    public class TimeScaleStartEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public TimeScaleStartEvent()
            : base(EEventType.TimeScaleStart)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public ITimeScaledGameElement Target { get; set; }
        public float Modifier { get; set; }
        #endregion
    }
}
