/*
 * Keeps elements attached to a circular ground as it moves and turns. When the Z rotation changes
 * through EulerAngles or LocalEulerAngles, each tracked element that is grounded is swung around
 * the ground's position by the same angle. On checkMovement, each tracked element that is not
 * grounded is shifted by the ground's offset. Which elements are tracked comes from
 * GravityCircleChange events: an element is added when the event names this transform as its new
 * collider and removed when it names this transform as the previous one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
	[RequireComponent(typeof(CircleCollider2D))]
	public class CircleMovingGround
		: MovingGround 
	{
		#region Inherited member(s)

		public override Vector3 EulerAngles
		{
			get { return base.EulerAngles; }
			set
			{
				// The delta is measured after the base setter runs, so it uses the Z that the base
				// actually stored. For example, going from 10 to 40 degrees rotates elements by 30
				// degrees, converted to radians.
				var previousZ = base.EulerAngles.z;
				base.EulerAngles = value;
				var z = base.EulerAngles.z - previousZ;
				this.rotateElements(z * Mathf.Deg2Rad);
			}
		}

		public override Vector3 LocalEulerAngles
		{
			get { return base.LocalEulerAngles; }
			set
			{
				var previousZ = base.LocalEulerAngles.z;
				base.LocalEulerAngles = value;
				var z = base.LocalEulerAngles.z - previousZ;
				this.rotateElements(z * Mathf.Deg2Rad);
			}
		}

		protected override void Awake()
		{
			base.Awake();
			m_circleCollider = m_collider as CircleCollider2D;
		}

		#endregion

		protected CircleCollider2D m_circleCollider;

		/// <summary>
		/// Changed only by the gravity circle handler. An element announced twice as new is added
		/// twice, and Remove drops one entry per call.
		/// </summary>
		private List<IGroundedGameElement> m_affectedElements = new List<IGroundedGameElement>();

		private void rotateElements(float deltaAngle)
		{
			for (int i = 0; i < m_affectedElements.Count; ++i)
			{
				var element = m_affectedElements[i];
				if (element.IsGrounded)
				{
					// Rotates in polar form: the offset from the centre keeps its length and gains
					// deltaAngle, so an offset of (2,0) with a 90 degree delta becomes (0,2). The
					// new offset has zero Z, so the element ends at the centre's Z.
					var originalPositionPortion = element.Position - this.Position;
					var radius = originalPositionPortion.magnitude;
					var previousAngle = Mathf.Atan2(originalPositionPortion.y, originalPositionPortion.x);
					var rotatedAngle = previousAngle + deltaAngle;
					var rotatedPositionPortion = new Vector3(
						Mathf.Cos(rotatedAngle) * radius,
						Mathf.Sin(rotatedAngle) * radius,
						0
					);

					element.Position = 
					this.Position + rotatedPositionPortion;
				}
			}
		}

		/// <summary>
		/// Only tracked elements that are not grounded are shifted by the ground's offset; grounded
		/// ones are not touched in this loop.
		/// </summary>
		public override void checkMovement(Vector3 positionOffset)
		{
			base.checkMovement(positionOffset);

			for (int i = 0; i < m_affectedElements.Count; ++i)
			{
				var element = m_affectedElements[i];
				if (!element.IsGrounded)
				{
					element.Position += positionOffset;
				}
			}
		}		

		protected override void OnEnable()
		{
			base.OnEnable();
			EventDispatcher
				.Singleton
				.addEventHandler(
					EEventType.GravityCircleChange,
					EventDispatcher.EPriority.Condition,
					this.onGravityCircleChangeEventHandler
				);
		}
		
		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher
				.Singleton
				.removeEventHandler(
					EEventType.GravityCircleChange, 
					EventDispatcher.EPriority.Condition, 
					this.onGravityCircleChangeEventHandler
				);
		}

		private void onGravityCircleChangeEventHandler(PankapuEventArgs args)
		{
			var gravityCircControlEvent = args.Event as GravityCircleChangeEvent;
			// One event either adds or removes; if both transforms match this one, the add branch
			// wins.
			if (gravityCircControlEvent.ColliderTransform == this.CachedTransform)
			{
				m_affectedElements.Add(gravityCircControlEvent.Target);
			}
			else if (gravityCircControlEvent.PreviousColliderTransform == this.CachedTransform) 
			{
				m_affectedElements.Remove(gravityCircControlEvent.Target);
			}
		}
	}
}
