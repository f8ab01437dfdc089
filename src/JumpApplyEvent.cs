/*
 * Event data for a jump impulse: the constructor tags it with EEventType.JumpApply, and the caller
 * sets Target, Reason and AirJump before the event goes out.
 */
namespace Pankapu
{
    /// <summary>
    /// The jump impulse of Target is applied.
    /// </summary>
    public class JumpApplyEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public JumpApplyEvent()
            : base(EEventType.JumpApply)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public Actor Target { get; set; }
        public EJumpReason Reason { get; set; }
        public bool AirJump { get; set; }
        #endregion
    }
}
