/*
 * Changes the damages of one combo step, chosen by ComboIndex, on an AbstractWeapon; unlike
 * ComboChangeEvent its Modifier is a float.
 */
namespace Pankapu
{
	public class ComboDamagesChangeEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public ComboDamagesChangeEvent()
            : base(EEventType.ComboDamagesChange)
        { }
        #endregion
        #region Definition - event specific properties     //==========================

        public AbstractWeapon Weapon { get; set; }
        public int ComboIndex { get; set; }
        public EOperationType Operation { get; set; }
        public float Modifier { get; set; }
        #endregion
    }
}
