/*
 * Event data tagged EEventType.LureInvokeEnd; besides the Actor, it tells handlers through
 * InvokeIsCancelled whether the invocation ended by being cancelled.
 */
namespace Pankapu
{
    /// <summary>
    /// Actor stops invoking its lure.
    /// </summary>
    public class LureInvokeEndEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public LureInvokeEndEvent()
            : base(EEventType.LureInvokeEnd)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public Actor Actor { get; set; }
        public bool InvokeIsCancelled { get; set; }
        #endregion
    }
}
