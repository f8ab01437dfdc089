/*
 * A pooled, instant action that sets a grounded element's gravity direction. On each start it
 * copies Target and Direction into one reused GravityDirectionChangeEvent, and InitializeVars
 * clears both so a pooled instance starts blank.
 */
using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Changes the gravity direction of Target.
	/// </summary>
	public class GravityDirectionChangeAction : PooledAbstractAction
	{
		//-------------------------------------------------------------------------
		private GravityDirectionChangeEvent m_startEvent = new GravityDirectionChangeEvent();

		//-------------------------------------------------------------------------
		#region Properties
		public override EActionType Type { get { return EActionType.GravityDirectionChange; } }
		/// <summary>
		/// Instant, so the action ends as soon as it has started.
		/// </summary>
		public override bool IsInstant { get { return true; } }

		public IGroundedGameElement Target { get; set; }
		/// <summary>
		/// Passed on exactly as given; nothing here normalises it or checks it for zero.
		/// </summary>
		public Vector2 Direction { get; set; }
		#endregion

		//-------------------------------------------------------------------------
		#region Constructors
		public GravityDirectionChangeAction()
		{
		}
		#endregion

		//-------------------------------------------------------------------------
		public override void InitializeVars()
		{
			Target = null;
			// A cleared instance holds the zero vector until a direction is assigned.
			Direction = Vector2.zero;
		}

		protected override void CreateStartEvents()
		{
			// The base runs first, and this action's event is added after whatever the base
			// prepares.
			base.CreateStartEvents();

			// The single event object is refilled on each start, so its values are the ones
			// current at start time.
			m_startEvent.Target = Target;
			m_startEvent.Direction = Direction;

			StartEvents.Add(m_startEvent);
		}
	}
}
