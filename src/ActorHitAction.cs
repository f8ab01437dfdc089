/*
 * Instant action that dispatches one hit event for the actors a caller puts in Actors before
 * Start. The event's list is refilled on each start, and the pool reset empties the action's own
 * list.
 */
using System.Collections.Generic;

namespace Pankapu
{
	public class ActorHitAction : PooledAbstractAction
	{
		#region PUBLIC VARS
		#endregion
		#region PROTECTED VARS
		private List<Actor> m_actors = new List<Actor>();
		private ActorHitEvent m_actorHitEvent = new ActorHitEvent();
		#endregion
		#region PUBLIC METHODS
		public ActorHitAction()
		{
			m_actors = new List<Actor>();
		}
		#endregion
		#region INTERFACE METHODS
		public override EActionType Type { get { return EActionType.ActorHit; } }
		public override bool IsInstant { get { return true; } }
		public List<Actor> Actors
		{
			get { return m_actors; }
		}
		#endregion
		#region PROTECTED VIRTUAL METHODS
		public override void InitializeVars()
		{
			m_actors.Clear();
		}

		protected override void CreateStartEvents()
		{
			base.CreateStartEvents();
			
			// Clearing first keeps actors from an earlier pooled use out of this event.
			m_actorHitEvent.Actors.Clear();
			m_actorHitEvent.Actors.AddRange(Actors);
			StartEvents.Add(m_actorHitEvent);
		}
		#endregion
		#region PRIVATE METHODS
		#endregion
	}
}
