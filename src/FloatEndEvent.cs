/*
 * Defines the event raised when an actor stops floating; the constructor fixes its type to
 * FloatEnd.
 */
namespace Pankapu
{
    /// <summary>
    /// Actor stops floating.
    /// </summary>
    public class FloatEndEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public FloatEndEvent()
            : base(EEventType.FloatEnd)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        /// <summary>
        /// Not set by the constructor; whoever sends the event fills it in.
        /// </summary>
        public Actor Actor { get; set; }
        #endregion
    }
}
