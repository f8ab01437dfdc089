/*
 * Event data for an element leaving quicksand, with the same two fields as the enter event, filled
 * by QuicksandAction when it stops.
 */
namespace Pankapu
{
    /// <summary>
    /// Target leaves a quicksand.
    /// </summary>
    public class QuicksandExitEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public QuicksandExitEvent()
            : base(EEventType.QuicksandExit)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public IGroundedGameElement Target { get; set; }
        public Quicksand Source { get; set; }
        #endregion
    }
}
