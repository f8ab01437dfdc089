/*
 * Event data tagged EEventType.JumpHeightChangeEnd, carrying the same Target and Modifier pair as
 * JumpHeightChangeStartEvent, with Target typed as any IGroundedGameElement rather than an actor.
 */
namespace Pankapu
{
    /// <summary>
    /// The jump height change of Target ends.
    /// </summary>
    public class JumpHeightChangeEndEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public JumpHeightChangeEndEvent()
            : base(EEventType.JumpHeightChangeEnd)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public IGroundedGameElement Target { get; set; }
        public float Modifier { get; set; }
        #endregion
    }
}
