namespace Pankapu
{
    /// <summary>
    /// The mini hint shown is closed.
    /// </summary>
    public class HintMiniClosedEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public HintMiniClosedEvent()
            : base(EEventType.HintMiniClosed)
        {}
        #endregion
    }
}
