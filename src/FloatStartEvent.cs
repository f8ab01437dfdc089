/*
 * Defines the event raised when an actor starts floating; the constructor fixes its type to
 * FloatStart.
 */
namespace Pankapu
{
    /// <summary>
    /// Actor starts floating.
    /// </summary>
    public class FloatStartEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public FloatStartEvent()
            : base(EEventType.FloatStart)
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
