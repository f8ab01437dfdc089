/*
 * Event data tagged EEventType.LureInvokeStart; its only property names the Actor, like the Actor
 * of the LureInvokeEndEvent that closes the invocation.
 */
namespace Pankapu
{
    /// <summary>
    /// Actor starts invoking its lure.
    /// </summary>
    public class LureInvokeStartEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public LureInvokeStartEvent()
            : base(EEventType.LureInvokeStart)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public Actor Actor { get; set; }
        #endregion
    }
}
