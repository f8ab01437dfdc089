/*
 * An instant action that, on each start, copies its variable name and amount into one reused
 * GameDataVarIntChangeEvent and adds that event to its start events.
 */
namespace Pankapu
{
	/// <summary>
	/// Adds Modifier to the int game variable Variable.
	/// </summary>
	public class GameDataVarIncrementIntAction : AbstractAction
	{
		//-------------------------------------------------------------------------
		private GameDataVarIntChangeEvent m_startEvent = new GameDataVarIntChangeEvent();

		//-------------------------------------------------------------------------
		#region Properties
		public override EActionType Type { get { return EActionType.GameDataVarIncrementInt; } }
		/// <summary>
		/// Instant, so the action ends as soon as it has started.
		/// </summary>
		public override bool IsInstant { get { return true; } }

		public string Variable { get; set; }
		public int Modifier { get; set; }
		#endregion

		//-------------------------------------------------------------------------
		#region Constructors
		public GameDataVarIncrementIntAction(string variable, int modifier)
		{
			// Both values can still be changed after construction; they are only read when the
			// start events are built.
			Variable = variable;
			Modifier = modifier;
		}
		#endregion

		//-------------------------------------------------------------------------
		protected override void CreateStartEvents()
		{
			// The base runs first, and this action's event is added after whatever the base
			// prepares.
			base.CreateStartEvents();

			// The same event object is refilled on every start, so it carries the values current
			// at start time.
			m_startEvent.Variable = Variable;
			m_startEvent.Modifier = Modifier;

			StartEvents.Add(m_startEvent);
		}
	}
}
