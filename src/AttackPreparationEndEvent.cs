/*
 * Ends attack preparation for an AbstractWeapon; PreparationCanceled tells whether the preparation
 * was cancelled.
 */
namespace Pankapu
{
    public class AttackPreparationEndEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public AttackPreparationEndEvent()
            : base(EEventType.AttackPreparationEnd)
        { }
        #endregion
        #region Definition - event specific properties     //==========================
        
        public AbstractWeapon Weapon { get; set; }
        public bool PreparationCanceled { get; set; }
        #endregion
    }
}
