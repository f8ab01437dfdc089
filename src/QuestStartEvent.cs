/*
 * Event data saying a quest begins; QuestStartAction sets Quest before raising it.
 */
namespace Pankapu
{
    /// <summary>
    /// Quest starts.
    /// </summary>
    public class QuestStartEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public QuestStartEvent()
            : base(EEventType.QuestStart)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public QuestData Quest { get; set; }
        #endregion
    }
}
