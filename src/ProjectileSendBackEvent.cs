/*
 * Event data for a projectile sent back: which weapon, which actor returns it, and whether it goes
 * to its thrower; ProjectileSendBackAction fills these fields.
 */
namespace Pankapu
{
    /// <summary>
    /// The projectile Weapon is sent back by SendBackSource.
    /// </summary>
    public class ProjectileSendBackEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public ProjectileSendBackEvent()
            : base(EEventType.ProjectileSendBack)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public AbstractWeapon Weapon { get; set; }
        public Actor SendBackSource { get; set; }
        public bool SendBackToSender { get; set; }
        #endregion
    }
}
