/*
 * An instant action that, when started, puts its element into one reused GameElementEnableEvent
 * and adds that event to its start events.
 */
namespace Pankapu
{
	/// <summary>
	/// Enables Element; the element does it on the GameElementEnableEvent.
	/// </summary>
	public class GameElementEnableAction : AbstractAction
	{
		//-------------------------------------------------------------------------
		private GameElementEnableEvent m_startEvent = new GameElementEnableEvent();

		//-------------------------------------------------------------------------
		#region Properties
		public override EActionType Type { get { return EActionType.GameElementEnable; } }
		/// <summary>
		/// Instant, so the action ends as soon as it has started.
		/// </summary>
		public override bool IsInstant { get { return true; } }

		public GameElement Element { get; set; }
		#endregion

		//-------------------------------------------------------------------------
		#region Constructors
		public GameElementEnableAction(GameElement element)
		{
			// Read only at start time, so it can be changed between construction and start.
			Element = element;
		}
		#endregion

		//-------------------------------------------------------------------------
		protected override void CreateStartEvents()
		{
			// The base runs first, and this action's event is added after whatever the base
			// prepares.
			base.CreateStartEvents();

			// The single event object is refilled on each start rather than allocated again.
			m_startEvent.Element = Element;

			StartEvents.Add(m_startEvent);
		}
	}
}
