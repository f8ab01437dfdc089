/*
 * Event data tagged EEventType.PauseEnd; PauseAction copies into it the PauseType its start event
 * carried, so the end matches the pause it closes.
 */
namespace Pankapu
{
    /// <summary>
    /// A pause of PauseType ends.
    /// </summary>
    public class PauseEndEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public PauseEndEvent()
            : base(EEventType.PauseEnd)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public EPauseType PauseType { get; set; }
        #endregion
    }
}
