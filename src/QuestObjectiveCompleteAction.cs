/*
 * Instant action, built with a quest and an objective number, that raises a
 * QuestObjectiveCompleteEvent carrying both as its start event.
 */
namespace Pankapu
{
	/// <summary>
	/// Completes the objective Objective of Quest.
	/// </summary>
	public class QuestObjectiveCompleteAction : AbstractAction
	{
		//-------------------------------------------------------------------------
		private QuestObjectiveCompleteEvent m_startEvent = new QuestObjectiveCompleteEvent();

		//-------------------------------------------------------------------------
		#region Properties
		public override EActionType Type { get { return EActionType.QuestObjectiveComplete; } }
		public override bool IsInstant { get { return true; } }

		public QuestData Quest { get; set; }
		/// <summary>
		/// Copied unchanged into the event with no range check here; QuestData keys objective texts
		/// by the same kind of number, two digits wide (5 gives _OBJECTIVE_05).
		/// </summary>
		public int Objective { get; set; }
		#endregion

		//-------------------------------------------------------------------------
		#region Constructors
		public QuestObjectiveCompleteAction(QuestData quest, int objective)
		{
			Quest = quest;
			Objective = objective;
		}
		#endregion

		//-------------------------------------------------------------------------
		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			// Both values are read when the events are built, not at construction.
			m_startEvent.Quest = Quest;
			m_startEvent.Objective = Objective;

			StartEvents.Add(m_startEvent);
		}
	}
}
