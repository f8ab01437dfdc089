/*
 * Starts a dodge for an Actor; GoForward is a plain flag the sender sets and DodgeEndEvent carries
 * too.
 */
namespace Pankapu
{
    public class DodgeStartEvent : AbstractEvent
    {
        #region Constructors    //====================================

        public DodgeStartEvent()
            : base(EEventType.DodgeStart)
        { }
        #endregion
        #region Definition - event specific properties     //======================
        
        public Actor Actor { get; set; }
        public bool GoForward { get; set; }
        #endregion
    }
}
