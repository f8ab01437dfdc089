/*
 * Long-running action that announces a moving actor entering an external force zone when it starts
 * and leaving the zone when it stops. It reuses one event object for each direction. A listener
 * cancelling the enter event prevents the start; cancelling the exit event keeps the action
 * running.
 */
namespace Pankapu
{
	public class ActorExternalForceZoneAction : PooledAbstractAction
	{
		#region PUBLIC VARS
		#endregion
		#region PROTECTED VARS
		private ActorEnterExternalForceZoneEvent m_enterEvent = new ActorEnterExternalForceZoneEvent();
		private ActorExitExternalForceZoneEvent m_exitEvent = new ActorExitExternalForceZoneEvent();
		#endregion
		#region PUBLIC METHODS
		public ActorExternalForceZoneAction() { }
		#endregion
		#region INTERFACE METHODS
		public override EActionType Type { get { return EActionType.ActorExternalForceZone; } }
		public override bool IsInstant { get { return false; } }
		public MovableActor Target { get; set; }
		public AbstractExternalForceZone Zone { get; set; }
		public override void InitializeVars()
		{
			Target = null;
			Zone = null;
		}

		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();

			m_enterEvent.Target = Target;
			m_enterEvent.Zone = Zone;
			StartEvents.Add(m_enterEvent);
		}

		protected override void CreateStopEvents()
		{
			base.CreateStopEvents();

			// Target and Zone are read again here, so changing them while running changes what the
			// exit event reports.
			m_exitEvent.Target = Target;
			m_exitEvent.Zone = Zone;
			StopEvents.Add(m_exitEvent);
		}
		#endregion
		#region PRIVATE METHODS
		#endregion
	}
}
