/*
 * An instant action that, on each start, copies its variable name and bool value into one reused
 * GameDataVarSetBoolEvent and adds that event to its start events.
 */
namespace Pankapu
{
	/// <summary>
	/// Sets the bool game variable Variable to Value.
	/// </summary>
	public class GameDataVarSetBoolAction : AbstractAction
	{
		//-------------------------------------------------------------------------
		private GameDataVarSetBoolEvent m_startEvent = new GameDataVarSetBoolEvent();

		//-------------------------------------------------------------------------
		#region Properties
		public override EActionType Type { get { return EActionType.GameDataVarSetBool; } }
		/// <summary>
		/// Instant, so the action ends as soon as it has started.
		/// </summary>
		public override bool IsInstant { get { return true; } }

		public string Variable { get; set; }
		public bool Value { get; set; }
		#endregion

		//-------------------------------------------------------------------------
		#region Constructors
		public GameDataVarSetBoolAction(string variable, bool value)
		{
			// Stored only here; they are read when the start events are built, not at
			// construction.
			Variable = variable;
			Value = value;
		}
		#endregion

		//-------------------------------------------------------------------------
		protected override void CreateStartEvents()
		{
			// The base runs first, and this action's event is added after whatever the base
			// prepares.
			base.CreateStartEvents();

			// The one event object is refilled on every start, so it always reflects the current
			// Variable and Value.
			m_startEvent.Variable = Variable;
			m_startEvent.Value = Value;

			StartEvents.Add(m_startEvent);
		}
	}
}
