/*
 * A timed action that despawns an actor. It copies its settings into a start event and an end
 * event that it keeps and reuses. Once the start event has been thrown, it reads back the despawn
 * type that event carries and uses it to set its own type and duration. When InstantDespawn is
 * set, the action reports itself as instant and passes an empty lookup ID to the start event.
 */
using UnityEngine;


//===============================================================================
namespace Pankapu
{
	public class DespawnAction : TimedAction
	{
		//-------------------------------------------------------------------------
		private string m_lookupDespawnID = string.Empty;
		
		/// <summary>
		/// Each action keeps one start event and one end event. They are refilled on every
		/// CreateStartEvents or CreateStopEvents call instead of being created anew for each run.
		/// </summary>
		private DespawnStartEvent m_despawnStartEvent = new DespawnStartEvent();
		private DespawnEndEvent m_despawnEndEvent = new DespawnEndEvent();
		
		//-------------------------------------------------------------------------
		
		#region Properties
		public override EActionType Type{ get { return EActionType.Despawn; } }
		public override bool IsInstant{ get { return InstantDespawn; } }
		
		public Actor Actor { get; set; }
		public string LookupDespawnID
		{
			// While InstantDespawn is true, the stored ID is hidden and an empty string is
			// returned. The setter still stores the value, so clearing InstantDespawn makes it
			// visible again.
			get{ return (InstantDespawn) ? string.Empty : m_lookupDespawnID; }
			set{ m_lookupDespawnID = value; }
		}
		public ActorAnimator.DespawnType DespawnType { get; set; }
		public bool InstantDespawn { get; set; }
		#endregion
		
		//-------------------------------------------------------------------------
		#region Constructors
		public DespawnAction ()
		{

		}
		#endregion
		
		//-------------------------------------------------------------------------
		public override void InitializeVars ()
		{
			Actor = null;
			LookupDespawnID = string.Empty;
			InstantDespawn = false;
		}

		protected override void CreateStartEvents ()
		{
			base.CreateStartEvents ();
			
			m_despawnStartEvent.Target = Actor;
			m_despawnStartEvent.DespawnType = DespawnType;
			m_despawnStartEvent.LookupDespawnID = LookupDespawnID;
			m_despawnStartEvent.InstantDespawn = InstantDespawn;
			
			StartEvents.Add (m_despawnStartEvent);
		}
		
		protected override void CreateStopEvents ()
		{
			base.CreateStopEvents ();
			
			m_despawnEndEvent.Target = Actor;
			m_despawnEndEvent.DespawnType = DespawnType;
			
			StopEvents.Add (m_despawnEndEvent);
		}
		
		protected override void eventThrowed (AbstractEvent e)
		{
			base.eventThrowed (e);
			
			if (e.Type == EEventType.DespawnStart) {
				DespawnStartEvent despawnStart = e as DespawnStartEvent;
				
				// The despawn type on the thrown event is adopted here, and the timed span takes
				// that type's Duration. With no type, the span falls back to 0.
				if (despawnStart.DespawnType != null) {
					DespawnType = despawnStart.DespawnType;
					Duration = despawnStart.DespawnType.Duration;
				} else {
					DespawnType = null;
					Duration = 0;
				}
				
			}
		}
	}
}
