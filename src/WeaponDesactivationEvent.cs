/*
 * An event tagged WeaponDesactivation through the base constructor; the sender fills Weapon after
 * constructing it, so Weapon stays null until then.
 */
namespace Pankapu
{
    /// <summary>
    /// Weapon is desactivated.
    /// </summary>
    public class WeaponDesactivationEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public WeaponDesactivationEvent()
            : base(EEventType.WeaponDesactivation)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public AbstractWeapon Weapon { get; set; }
        #endregion
    }
}
