/*
 * Event data tagged EEventType.LevelUnlock; Chapter and Level are plain ints, so the event itself
 * does no range check on the level it names.
 */
namespace Pankapu
{
    /// <summary>
    /// Level of Chapter is unlocked.
    /// </summary>
    public class LevelUnlockEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public LevelUnlockEvent()
            : base(EEventType.LevelUnlock)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public int Chapter { get; set; }
        public int Level { get; set; }
        #endregion
    }
}
