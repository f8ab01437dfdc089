/*
 * Event data for an element entering quicksand: the grounded element and the quicksand, filled by
 * QuicksandAction when it starts.
 */
namespace Pankapu
{
    /// <summary>
    /// Target enters a quicksand.
    /// </summary>
    public class QuicksandEnterEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public QuicksandEnterEvent()
            : base(EEventType.QuicksandEnter)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public IGroundedGameElement Target { get; set; }
        public Quicksand Source { get; set; }
        #endregion
    }
}
