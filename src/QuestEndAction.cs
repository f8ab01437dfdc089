/*
 * Instant action, built around one quest, that raises a QuestCompleteEvent naming that quest as
 * its start event.
 */
namespace Pankapu
{
	/// <summary>
	/// Completes Quest.
	/// </summary>
	public class QuestEndAction : AbstractAction
	{
		//-------------------------------------------------------------------------
		private QuestCompleteEvent m_startEvent = new QuestCompleteEvent();

		//-------------------------------------------------------------------------
		#region Properties
		public override EActionType Type { get { return EActionType.QuestEnd; } }
		public override bool IsInstant { get { return true; } }

		/// <summary>
		/// Has a public setter, so the quest can be changed after construction; CreateStartEvents
		/// reads it at the time it runs.
		/// </summary>
		public QuestData Quest { get; set; }
		#endregion

		//-------------------------------------------------------------------------
		#region Constructors
		public QuestEndAction(QuestData quest)
		{
			Quest = quest;
		}
		#endregion

		//-------------------------------------------------------------------------
		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			// The one event instance is refilled on every call.
			m_startEvent.Quest = Quest;

			StartEvents.Add(m_startEvent);
		}
	}
}
