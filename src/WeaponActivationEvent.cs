/*
 * An event tagged WeaponActivation through the base constructor; the sender fills Weapon after
 * constructing it, so Weapon stays null until then.
 */
namespace Pankapu
{
    /// <summary>
    /// Weapon is activated.
    /// </summary>
    public class WeaponActivationEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public WeaponActivationEvent()
            : base(EEventType.WeaponActivation)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public AbstractWeapon Weapon { get; set; }
        #endregion
    }
}
