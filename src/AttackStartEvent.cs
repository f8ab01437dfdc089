/*
 * Starts an attack of an AbstractWeapon with its Combo step and AttackId; AttackEndEvent carries
 * the same pair.
 */
namespace Pankapu
{
    public class AttackStartEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public AttackStartEvent()
            : base(EEventType.AttackStart)
        {}
        #endregion
        #region Definition - event specific properties     //==========================
        
        public AbstractWeapon Weapon { get; set; }
        public int Combo { get; set; }
        public int AttackId { get; set; }
        #endregion
    }
}
