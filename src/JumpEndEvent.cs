/*
 * Event data tagged EEventType.JumpEnd; its one property, Target, is a MovableActor, the same type
 * JumpEndAction holds.
 */
namespace Pankapu
{
    /// <summary>
    /// Target ends its jump.
    /// </summary>
    public class JumpEndEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public JumpEndEvent()
            : base(EEventType.JumpEnd)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public MovableActor Target { get; set; }
        #endregion
    }
}
