/*
 * Event data for a weapon unlock: the constructor tags the event with the WeaponUnlock type, and
 * two settable properties name the aegis and the weapon within it.
 */
namespace Pankapu
{
    /// <summary>
    /// Weapon WeaponID of the aegis Aegis is unlocked.
    /// </summary>
    public class WeaponUnlockEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public WeaponUnlockEvent()
            : base(EEventType.WeaponUnlock)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public EAegisType Aegis { get; set; }
        public EWeaponID WeaponID { get; set; }
        #endregion
    }
}
