/*
 * Tagged EEventType.DialogClose; unlike DialogClosedEvent it carries no dialog ID.
 */
namespace Pankapu
{
    public class DialogCloseEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public DialogCloseEvent()
            : base(EEventType.DialogClose)
        {}
        #endregion
    }
}
