using System;
using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Movement of an actor that only jumps along parabolas (fish out of lava, frogs). A jump start
	/// of its actor gives the top of the parabola (relative to the start) and the height of the
	/// landing point (relative to the start); under Gravity the actor rises to that top, raising
	/// TopReached there, then falls to the landing height, ends the jump, raises EndReached and stops.
	/// </summary>
	public class JumpActorBehaviour : AbstractActorMovementBehaviour
	{
		#region Inspector fields

		/// <summary>Vertical acceleration, negative (units per second squared).</summary>
		public float Gravity = -20f;

		#endregion

		public event EventHandler TopReached;
		public event EventHandler EndReached;

		private bool m_jumping;
		private bool m_topReached;
		private float m_landingHeight;
		private EventArgs m_eventArgs = new EventArgs();

		public override EType Type
		{
			get { return EType.Jump; }
		}

		#region MonoBehaviour methods

		private void OnEnable()
		{
			EventDispatcher.Singleton.addEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Indicator, onJumpStartEventHandler);
		}

		private void OnDisable()
		{
			EventDispatcher.Singleton.removeEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Indicator, onJumpStartEventHandler);
			m_jumping = false;
		}

		#endregion

		#region Jump

		/// <summary>Starts a parabola from the actor's position.</summary>
		private void startParabola(Vector2 topPosition, float targetDisplacement)
		{
			float gravity = Mathf.Min(Gravity, -0.0001f);
			float height = Mathf.Max(0f, topPosition.y);
			// Time to the top: t = sqrt(2h / g), with the speed that cancels at the top.
			float timeToTop = Mathf.Sqrt(2f * height / -gravity);
			float verticalSpeed = -gravity * timeToTop;
			float horizontalSpeed = timeToTop > 0f ? topPosition.x / timeToTop : 0f;

			LocalVelocity = new Vector2(horizontalSpeed, verticalSpeed);
			m_landingHeight = Actor.Position.y + targetDisplacement;
			m_topReached = false;
			m_jumping = true;
		}

		private void onJumpStartEventHandler(PankapuEventArgs args)
		{
			JumpStartEvent e = args.Event as JumpStartEvent;
			if (e.Target == Actor)
			{
				startParabola(e.ParabolaTopPosition, e.ParabolaTargetDisplacement);
			}
		}

		public override void ComputeMovement(float deltaTime)
		{
			if (!m_jumping)
			{
				return;
			}

			Vector2 velocity = LocalVelocity;
			Vector3 position = Actor.Position;
			position.x += velocity.x * deltaTime;
			position.y += velocity.y * deltaTime + 0.5f * Gravity * deltaTime * deltaTime;
			velocity.y += Gravity * deltaTime;
			LocalVelocity = velocity;

			if (!m_topReached && velocity.y <= 0f)
			{
				m_topReached = true;
				if (TopReached != null)
				{
					TopReached(this, m_eventArgs);
				}
			}

			if (m_topReached && position.y <= m_landingHeight)
			{
				position.y = m_landingHeight;
				Actor.Position = position;
				LocalVelocity = Vector2.zero;
				m_jumping = false;
				Actor.EndJump();
				if (EndReached != null)
				{
					EndReached(this, m_eventArgs);
				}
				return;
			}

			Actor.Position = position;
		}

		#endregion
	}
}
