namespace Pankapu
{
    /// <summary>
    /// The hints shown are closed.
    /// </summary>
    public class HintClosedEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public HintClosedEvent()
            : base(EEventType.HintClosed)
        {}
        #endregion
    }
}
