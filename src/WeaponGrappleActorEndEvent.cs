/*
 * An event tagged WeaponGrappleActorEnd through the base constructor, carrying the grappling
 * weapon, the target it releases and a SourceAction. All three properties stay null until the
 * sender sets them.
 */
namespace Pankapu
{
    /// <summary>
    /// Weapon stops grappling Target.
    /// </summary>
    public class WeaponGrappleActorEndEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public WeaponGrappleActorEndEvent()
            : base(EEventType.WeaponGrappleActorEnd)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public AbstractWeapon Weapon { get; set; }
        public MovableActor Target { get; set; }
        public AbstractAction SourceAction { get; set; }
        #endregion
    }
}
