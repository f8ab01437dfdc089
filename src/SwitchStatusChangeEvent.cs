/*
 * Data-only event typed SwitchStatusChange; whoever raises it fills Target and NewStatus, as
 * SwitchStatusChangeAction does from its own Target and Status.
 */
namespace Pankapu
{
    /// <summary>
    /// Target switch turns on or off.
    /// </summary>
    public class SwitchStatusChangeEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public SwitchStatusChangeEvent()
            : base(EEventType.SwitchStatusChange)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public Switch Target { get; set; }
        public bool NewStatus { get; set; }
        #endregion
    }
}
