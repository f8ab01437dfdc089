/*
 * An event tagged WeaponGrappleActorStart through the base constructor, carrying the weapon, its
 * target, a SourceAction and the ClearGround flag. The references stay null and ClearGround stays
 * false until the sender sets them.
 */
namespace Pankapu
{
    /// <summary>
    /// Weapon starts grappling Target.
    /// </summary>
    public class WeaponGrappleActorStartEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public WeaponGrappleActorStartEvent()
            : base(EEventType.WeaponGrappleActorStart)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public AbstractWeapon Weapon { get; set; }
        public MovableActor Target { get; set; }
        public bool ClearGround { get; set; }
        public AbstractAction SourceAction { get; set; }
        #endregion
    }
}
