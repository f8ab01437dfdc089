/*
 * Announces the opening of the dialog identified by DialogID, a free string that nothing in this
 * type checks.
 */
namespace Pankapu
{
    public class DialogOpenEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public DialogOpenEvent()
            : base(EEventType.DialogOpen)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public string DialogID { get; set; }
        #endregion
    }
}
