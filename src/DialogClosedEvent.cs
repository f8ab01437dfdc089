/*
 * Reports that the dialog named by DialogID has closed; DialogCloseEvent is a separate type with
 * no payload.
 */
namespace Pankapu
{
    public class DialogClosedEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public DialogClosedEvent()
            : base(EEventType.DialogClosed)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public string DialogID { get; set; }
        #endregion
    }
}
