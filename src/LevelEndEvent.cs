/*
 * Event data tagged EEventType.LevelEnd: how the character despawns, why and how the level ends,
 * and which part and entry point come next.
 */
namespace Pankapu
{
    /// <summary>
    /// The level ends, for EndReason.
    /// </summary>
    public class LevelEndEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public LevelEndEvent()
            : base(EEventType.LevelEnd)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public EndPoint.EDespawnType DespawnType { get; set; }
        public ELevelEndReason EndReason { get; set; }
        public ELevelEndType EndType { get; set; }
        public int NextPart { get; set; }
        public int EntryPoint { get; set; }
        /// <summary>
        /// Each Force flag comes with the value after it: the scene name goes with ForceNextScene,
        /// the entry point index with ForceNextSceneEntryPoint.
        /// </summary>
        public bool ForceNextScene { get; set; }
        public string ForceNextSceneName { get; set; }
        public bool ForceNextSceneEntryPoint { get; set; }
        public int ForceNextSceneEntryPointIndex { get; set; }
        #endregion
    }
}
