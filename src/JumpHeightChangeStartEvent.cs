namespace Pankapu
{
    /// <summary>
    /// The jump height of Target is changed by Modifier.
    /// </summary>
    public class JumpHeightChangeStartEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public JumpHeightChangeStartEvent()
            : base(EEventType.JumpHeightChangeStart)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public IGroundedGameElement Target { get; set; }
        public float Modifier { get; set; }
        #endregion
    }
}
