/*
 * Tagged EEventType.AttackPreparationStart, its only payload is the AbstractWeapon whose attack
 * preparation begins.
 */
namespace Pankapu
{
    public class AttackPreparationStartEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public AttackPreparationStartEvent()
            : base(EEventType.AttackPreparationStart)
        { }
        #endregion
        #region Definition - event specific properties     //==========================
        
        public AbstractWeapon Weapon { get; set; }
        #endregion
    }
}
