namespace Pankapu
{
    /// <summary>
    /// The level starts. Handlers choose the Checkpoint the main character spawns at.
    /// </summary>
    public class LevelStartEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public LevelStartEvent()
            : base(EEventType.LevelStart)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public Checkpoint Checkpoint { get; set; }
        public bool FirstTime { get; set; }
        public bool RespawnFromDeath { get; set; }
        #endregion
    }
}
