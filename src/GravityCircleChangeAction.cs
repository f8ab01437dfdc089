/*
 * A pooled, instant action that reports a change of the circle collider giving a grounded element
 * its gravity. It carries both the new collider and the previous one, each with its transform and
 * Inside flag. On start, all seven values are copied into one reused GravityCircleChangeEvent.
 * InitializeVars resets them, so an instance taken from the pool carries nothing from its last
 * use.
 */
using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Changes the circle collider that gives Target its gravity, from the previous one.
	/// </summary>
	public class GravityCircleChangeAction : PooledAbstractAction
	{
		//-------------------------------------------------------------------------
		private GravityCircleChangeEvent m_startEvent = new GravityCircleChangeEvent();

		//-------------------------------------------------------------------------
		#region Properties
		public override EActionType Type { get { return EActionType.GravityCircleChange; } }
		/// <summary>
		/// Instant, so the action ends as soon as it has started.
		/// </summary>
		public override bool IsInstant { get { return true; } }

		public IGroundedGameElement Target { get; set; }
		public CircleCollider2D Collider { get; set; }
		public Transform ColliderTransform { get; set; }
		public bool Inside { get; set; }
		/// <summary>
		/// The previous collider is passed along with the new one, so the receiver needs no memory
		/// of its own to know what is being replaced.
		/// </summary>
		public CircleCollider2D PreviousCollider { get; set; }
		public Transform PreviousColliderTransform { get; set; }
		public bool PreviousInside { get; set; }
		#endregion

		//-------------------------------------------------------------------------
		#region Constructors
		public GravityCircleChangeAction()
		{
		}
		#endregion

		//-------------------------------------------------------------------------
		public override void InitializeVars()
		{
			// Every property goes back to null or false here; a field left out would leak a stale
			// target or collider into the next use of the pooled instance.
			Target = null;
			Collider = null;
			ColliderTransform = null;
			Inside = false;
			PreviousCollider = null;
			PreviousColliderTransform = null;
			PreviousInside = false;
		}

		protected override void CreateStartEvents()
		{
			// The base runs first, and this action's event is added after whatever the base
			// prepares.
			base.CreateStartEvents();

			// The reused event is overwritten field by field on each start, so every property must
			// be copied, including the false and null ones.
			m_startEvent.Target = Target;
			m_startEvent.Collider = Collider;
			m_startEvent.ColliderTransform = ColliderTransform;
			m_startEvent.Inside = Inside;
			m_startEvent.PreviousCollider = PreviousCollider;
			m_startEvent.PreviousColliderTransform = PreviousColliderTransform;
			m_startEvent.PreviousInside = PreviousInside;

			StartEvents.Add(m_startEvent);
		}
	}
}
