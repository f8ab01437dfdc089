/*
 * Asks to change the combo of an AbstractWeapon by an integer Modifier, applied according to the
 * EOperationType in Operation.
 */
namespace Pankapu
{
	public class ComboChangeEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public ComboChangeEvent()
            : base(EEventType.ComboChange)
        { }
        #endregion
        #region Definition - event specific properties     //==========================

        public AbstractWeapon Weapon { get; set; }
        public EOperationType Operation { get; set; }
        public int Modifier { get; set; }
        #endregion
    }
}
