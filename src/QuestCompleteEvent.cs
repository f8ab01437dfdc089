/*
 * Event data saying a quest is finished; QuestEndAction sets Quest and raises it under the
 * QuestComplete event type.
 */
namespace Pankapu
{
    /// <summary>
    /// Quest is completed.
    /// </summary>
    public class QuestCompleteEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public QuestCompleteEvent()
            : base(EEventType.QuestComplete)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public QuestData Quest { get; set; }
        #endregion
    }
}
