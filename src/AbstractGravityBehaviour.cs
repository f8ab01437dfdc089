/*
 * Moves an IGroundedGameElement under a configurable gravity direction, keeping its velocity in a
 * local frame where x runs along GravityPerpendicularDirection and positive y points against
 * GravityDirection. Initialize must run before the other calls, because WarpToGround,
 * SetGravityDirection and subclass moves all dereference Target. ApplyGravityAndMove runs one
 * step: ComputeGravity lowers the stored local y velocity, then the subclass's Move applies
 * velocity times deltaTime. Subclasses supply the perpendicular direction and the actual
 * displacement.
 */
using UnityEngine;

namespace Pankapu
{
	public abstract class AbstractGravityBehaviour : MonoBehaviour
	{
		public enum EGravityBehaviourType {
			Normal,
			Circle,
		}

		public abstract EGravityBehaviourType BehaviourType { get; }

		public abstract Vector2 DefaultGravityDirection { get; }

		public Vector2 GravityPerpendicularDirection {
			get;
			protected set;
		}

		public BoxCollider2D PositionCollider;

		public bool CollisionAbove {
			get;
			set;
		}

		public bool CollisionForward {
			get;
			set;
		}

		public bool CollisionBackward {
			get;
			set;
		}

		public float Gravity = 25.0f;
		public Vector2 GravityDirection = Vector2.down;

		protected bool m_willfallForward;

		public bool WillFallForward {
			get {
				return m_willfallForward;
			}
		}

		public IGroundedGameElement Target {
			get;
			protected set;
		}

		protected Vector2 m_localVelocity;

		public Vector2 LocalVelocity {
			get {
				return m_localVelocity;
			}
			set {
				m_localVelocity = value;
			}
		}

		public bool VerticalDetection {
			get;
			set;
		}
		public bool HorizontalDetection {
			get;
			set;
		}
		public bool StopOnFall {
			get;
			set;
		}
		public bool VerticalDetectionDefault = true;
		public bool HorizontalDetectionDefault = true;

		protected AbstractGravityBehaviour ()
		{
		}
		protected virtual void OnDestroy() {
			PositionCollider = null;
		}
		/// <summary>
		/// Resets per-element state so the behaviour starts with no recorded collisions and with
		/// detection switches copied from the serialized defaults.
		/// </summary>
		public virtual void Initialize(IGroundedGameElement pTarget) {
			Target = pTarget;
			updateGravityPerpendicularDirection ();

			m_willfallForward = false;
			CollisionForward = false;
			CollisionBackward = false;
			CollisionAbove = false;

			VerticalDetection = VerticalDetectionDefault;
			HorizontalDetection = HorizontalDetectionDefault;
		}
		public virtual void Uninitialize() {

		}
		protected abstract void updateGravityPerpendicularDirection ();

		/// <summary>
		/// Steps down one local unit per call with deltaTime 0, stopping as soon as Target reports
		/// grounded or after ten steps, so it covers at most ten units.
		/// </summary>
		public void WarpToGround () {
			int counter = 0;
			while (!Target.IsGrounded && ((counter++) < 10)) {
				Move (new Vector2(0.0f, -1.0f), 0.0f);
			}
		}

		public abstract void Move(Vector2 localDeltaMovement, float deltaTime = 0f, 
		                          bool computeVerticalVelocityWithRealDisplacement = false, 
		                          bool overrideGravityValue = false, float overridedGravityValue = 0.0f);
		
		public abstract void CheckMovingPlatformAsGround (Collider2D movingGroundCollider, Vector2 movingGroundDeltaMovement);
		public abstract void MoveWithGround (Vector2 movingGroundDeltaMovement);

		public abstract void PushedByGround (MovingGround ground, Collider2D groundCollider, Vector3 groundMovement);
		
		/// <summary>
		/// Acts only on an actual change; the stored local velocity is zeroed because its axes
		/// belong to the old frame, and the current ground is released.
		/// </summary>
		public void SetGravityDirection(Vector2 value) {
			if (this.GravityDirection != value) {
				this.GravityDirection = value;
				this.updateGravityPerpendicularDirection ();
				this.m_localVelocity = Vector2.zero;
				Target.ClearGround ();
			}
		}

		public void ComputeWorldDeltaMovement(Vector2 localDeltaMovement, out Vector2 horizontalDeltaMovement, out Vector2 verticalDeltaMovement)
		{
			horizontalDeltaMovement = ComputeWorldHorizontalDeltaMovement(localDeltaMovement);
			verticalDeltaMovement = ComputeWorldVerticalDeltaMovement(localDeltaMovement);
		}
		/// <summary>
		/// With local (2, 3) and a perpendicular of (1, 0), the result is (2, 0).
		/// </summary>
		public Vector2 ComputeWorldHorizontalDeltaMovement(Vector2 localDeltaMovement)
		{
			return localDeltaMovement.x * this.GravityPerpendicularDirection;
		}
		/// <summary>
		/// Local y is measured against gravity: with GravityDirection (0, -1) and local y 3, the
		/// result is -3 * (0, -1) = (0, 3), which is upward.
		/// </summary>
		public Vector2 ComputeWorldVerticalDeltaMovement(Vector2 localDeltaMovement)
		{
			return -localDeltaMovement.y * this.GravityDirection;
		}
		public void ApplyGravityAndMove(float deltaTime) {
			this.ComputeGravity (deltaTime);
			this.Move (this.m_localVelocity * deltaTime, deltaTime);
		}
		public void ComputeGravity(float deltaTime){
			this.UpdateVelocityWithGravity (ref m_localVelocity, deltaTime);
		}
		/// <summary>
		/// With Gravity 25 and deltaTime 0.02, local y velocity drops by 0.5 per call.
		/// </summary>
		public void UpdateVelocityWithGravity(ref Vector2 localVelocity, float deltaTime) {
			localVelocity.y -= Gravity * deltaTime;
		}
	}
}
