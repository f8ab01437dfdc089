/*
 * Instant action that, each time it starts, fills its single reusable JumpEndEvent with Target and
 * adds it to StartEvents after the base class has prepared them.
 */
namespace Pankapu
{
	/// <summary>
	/// Ends the jump of Target; refused when Target is not jumping.
	/// </summary>
	public class JumpEndAction : AbstractAction
	{
		//-------------------------------------------------------------------------
		private JumpEndEvent m_startEvent = new JumpEndEvent();

		//-------------------------------------------------------------------------
		#region Properties
		public override EActionType Type { get { return EActionType.JumpEnd; } }
		public override bool IsInstant { get { return true; } }

		public MovableActor Target { get; set; }
		#endregion

		//-------------------------------------------------------------------------
		#region Constructors
		public JumpEndAction(MovableActor target)
		{
			Target = target;
		}
		#endregion

		//-------------------------------------------------------------------------
		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			// Target is copied at every start, so the event carries the Target held at that
			// moment, even if it was changed after construction.
			m_startEvent.Target = Target;

			StartEvents.Add(m_startEvent);
		}
	}
}
