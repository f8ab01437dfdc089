/*
 * Closes an attack of an AbstractWeapon, with the Combo step and AttackId given by the sender and
 * an InterruptedByCombo flag.
 */
namespace Pankapu
{
	public class AttackEndEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public AttackEndEvent()
            : base(EEventType.AttackEnd)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public AbstractWeapon Weapon { get; set; }
        public int Combo { get; set; }
        public int AttackId { get; set; }
        public bool InterruptedByCombo { get; set; }
        #endregion
    }
}
