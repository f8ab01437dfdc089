/*
 * Tagged EEventType.AttackPreparationReady, its only payload is the AbstractWeapon whose attack
 * preparation is ready.
 */
namespace Pankapu
{
    public class AttackPreparationReadyEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public AttackPreparationReadyEvent()
            : base(EEventType.AttackPreparationReady)
        { }
        #endregion
        #region Definition - event specific properties     //==========================
        
        public AbstractWeapon Weapon { get; set; }
        #endregion
    }
}
