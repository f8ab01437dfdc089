/*
 * An event tagged WeaponGrappleTry carrying a weapon and a list of targets, with IsBlocked as the
 * flag for a target to block the grapple. InitializeExecutionVars clears IsBlocked to false after
 * the base reset, so a block set during an earlier run does not carry into the next.
 */
namespace Pankapu
{
    using System.Collections.Generic;

    /// <summary>
    /// Weapon tries to grapple Targets; a target may block it.
    /// </summary>
    public class WeaponGrappleTryEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public WeaponGrappleTryEvent()
            : base(EEventType.WeaponGrappleTry)
        {}
        #endregion
        #region Methods : public    //===================================

        public override void InitializeExecutionVars()
        {
            base.InitializeExecutionVars();
            IsBlocked = false;
        }
        #endregion
        #region Definition - event specific properties     //==========================

        public AbstractWeapon Weapon { get; set; }
        /// <summary>
        /// Targets stays null until set, and nothing here copies or checks the list.
        /// </summary>
        public List<MovableActor> Targets { get; set; }
        public bool IsBlocked { get; set; }
        #endregion
    }
}
