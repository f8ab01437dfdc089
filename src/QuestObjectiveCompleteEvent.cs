/*
 * Event data for one finished quest objective: the quest and the objective's number, both set by
 * QuestObjectiveCompleteAction before it is raised.
 */
namespace Pankapu
{
    /// <summary>
    /// Objective of Quest is completed.
    /// </summary>
    public class QuestObjectiveCompleteEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public QuestObjectiveCompleteEvent()
            : base(EEventType.QuestObjectiveComplete)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public QuestData Quest { get; set; }
        public int Objective { get; set; }
        #endregion
    }
}
