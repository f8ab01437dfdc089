/*
 * Data-only event typed TimeScaleEnd, carrying the element whose time scale changes and the
 * Modifier no longer applied; it mirrors TimeScaleStartEvent's two fields.
 */
namespace Pankapu
{
    /// <summary>
    /// Time scale Modifier stops applying to Target.
    /// </summary>
    public class TimeScaleEndEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public TimeScaleEndEvent()
            : base(EEventType.TimeScaleEnd)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public ITimeScaledGameElement Target { get; set; }
        public float Modifier { get; set; }
        #endregion
    }
}
