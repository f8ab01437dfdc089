/*
 * Instant action, built around one quest, that raises a QuestStartEvent naming that quest as its
 * start event.
 */
namespace Pankapu
{
	/// <summary>
	/// Starts Quest.
	/// </summary>
	public class QuestStartAction : AbstractAction
	{
		//-------------------------------------------------------------------------
		private QuestStartEvent m_startEvent = new QuestStartEvent();

		//-------------------------------------------------------------------------
		#region Properties
		public override EActionType Type { get { return EActionType.QuestStart; } }
		public override bool IsInstant { get { return true; } }

		public QuestData Quest { get; set; }
		#endregion

		//-------------------------------------------------------------------------
		#region Constructors
		public QuestStartAction(QuestData quest)
		{
			// The quest is kept as given; a null quest reaches the event as null.
			Quest = quest;
		}
		#endregion

		//-------------------------------------------------------------------------
		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			// The single event object is refilled each time the start events are built.
			m_startEvent.Quest = Quest;

			StartEvents.Add(m_startEvent);
		}
	}
}
