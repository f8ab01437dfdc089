/*
 * A pooled action with a duration: its start event tells that Target enters the gravity switch
 * zone Source, and its stop event tells that it leaves. Both events are reused fields filled from
 * the same two properties, so the exit names the zone that was entered unless they change in
 * between.
 */
namespace Pankapu
{
	/// <summary>
	/// Keeps Target in the gravity switch zone Source from Start to Stop.
	/// </summary>
	public class GravitySwitchZoneAction : PooledAbstractAction
	{
		//-------------------------------------------------------------------------
		private GravitySwitchZoneEnterEvent m_startEvent = new GravitySwitchZoneEnterEvent();
		/// <summary>
		/// A second reused event object, used only when the action stops.
		/// </summary>
		private GravitySwitchZoneExitEvent m_stopEvent = new GravitySwitchZoneExitEvent();

		//-------------------------------------------------------------------------
		#region Properties
		public override EActionType Type { get { return EActionType.GravitySwitchZone; } }
		/// <summary>
		/// Not instant: the action stays running between its enter and exit events.
		/// </summary>
		public override bool IsInstant { get { return false; } }

		public IGroundedGameElement Target { get; set; }
		public GravitySwitchZone Source { get; set; }
		#endregion

		//-------------------------------------------------------------------------
		#region Constructors
		public GravitySwitchZoneAction()
		{
		}
		#endregion

		//-------------------------------------------------------------------------
		public override void InitializeVars()
		{
			// Cleared for pool reuse; a stale Source would send the wrong zone in the next exit
			// event.
			Target = null;
			Source = null;
		}

		protected override void CreateStartEvents()
		{
			// The base runs first, and this action's event is added after whatever the base
			// prepares.
			base.CreateStartEvents();

			m_startEvent.Target = Target;
			m_startEvent.Source = Source;

			StartEvents.Add(m_startEvent);
		}

		protected override void CreateStopEvents()
		{
			// The base runs first, and the exit event is added after whatever the base prepares.
			base.CreateStopEvents();

			// Read again at stop time, so this pairs with the enter event only while Target and
			// Source are unchanged.
			m_stopEvent.Target = Target;
			m_stopEvent.Source = Source;

			StopEvents.Add(m_stopEvent);
		}
	}
}
