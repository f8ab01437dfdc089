/*
 * Ends a dodge; it has the same two properties as DodgeStartEvent, the Actor and a GoForward flag.
 */
namespace Pankapu
{
    public class DodgeEndEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public DodgeEndEvent()
            : base(EEventType.DodgeEnd)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

         public Actor Actor { get; set; }
        public bool GoForward { get; set; }
        #endregion

    }
}
