/*
 * Carries burn modifiers for a GameElement: an integer damage modifier and float modifiers for
 * damage interval, duration and chances; how each is combined is left to the handlers.
 */
namespace Pankapu
{
    public class BurnInfoChangeEvent : AbstractEvent
    {
        #region Constructor     //==============================

        public BurnInfoChangeEvent()
            : base(EEventType.BurnInfoChange)
        { }
        #endregion
        #region Definition - event specific properties     //==========================

        public GameElement Target { get; set; }
        public int DamagesModifier { get; set; }
        public float DamagesIntervalModifier { get; set; }
        public float DurationModifier { get; set; }
        public float ChancesModifier { get; set; }
        #endregion
    }
}
