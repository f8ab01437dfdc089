/*
 * Event data for a music change: the music event's name and whether the previous music may fade
 * out, as set by SetMusicAction.
 */
namespace Pankapu
{
    /// <summary>
    /// The music changes to FmodEvent.
    /// </summary>
    public class SetMusicEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public SetMusicEvent()
            : base(EEventType.SetMusic)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public string FmodEvent { get; set; }
        public bool AllowFadeOutOnPreviousMusic { get; set; }
        #endregion
    }
}
