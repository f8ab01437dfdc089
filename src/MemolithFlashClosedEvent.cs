namespace Pankapu
{
    /// <summary>
    /// The memolith flash is closed.
    /// </summary>
    public class MemolithFlashClosedEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public MemolithFlashClosedEvent()
            : base(EEventType.MemolithFlashClosed)
        {}
        #endregion
    }
}
