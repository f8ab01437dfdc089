/*
 * Moves Target along the surface of a circle collider, either outside it with gravity toward the
 * centre or inside it with gravity away from the centre. Move turns local x into an arc angle and
 * local y into a change of radial distance, places and rotates Target, then recomputes gravity and
 * velocity. The current circle is swapped by GravityCircleChange events heard while enabled.
 * Initialize records the inspector circle as defaults and starts an action carrying it, and
 * Uninitialize starts one carrying no circle.
 */
using UnityEngine;

namespace Pankapu{
	public class CircleGravityBehaviour : AbstractGravityBehaviour {
		public override EGravityBehaviourType BehaviourType {
			get {
				return EGravityBehaviourType.Circle;
			}
		}
		/// <summary>
		/// Default values are a snapshot taken once in Initialize of the inspector-assigned circle,
		/// before any event replaces the live fields.
		/// </summary>
		public Transform DefaultCircleColliderTransform { get; private set; }

		public bool ForceRadius;
		public float ForcedRadius;

		public Transform CircleColliderTransform;
		public CircleCollider2D DefaultCircleCollider { get; private set; }
		public CircleCollider2D CircleCollider;

		public bool DefaultInsideCircle { get; private set; }
		public bool InsideCircle;

		[Tooltip("if true, the vertical distance doesn't change the radius of the circle")]
		public bool IgnoreVerticalDistance = true;

		public override Vector2 DefaultGravityDirection {
			get {
				// Points from Target toward the circle centre whatever the value of InsideCircle.
				return (Vector2)(CircleColliderTransform.position - Target.Position).normalized;
			}
		}

		/// <summary>
		/// Rotates gravity 90 degrees counterclockwise: gravity (0, -1) has angle -pi/2, plus pi/2
		/// gives 0, so the perpendicular is (1, 0).
		/// </summary>
		protected override void updateGravityPerpendicularDirection () {
			float angleRad = Mathf.Atan2 (GravityDirection.y, GravityDirection.x);
			angleRad += Mathf.PI * 0.5f;

			this.GravityPerpendicularDirection = new Vector2 (
				Mathf.Cos(angleRad),
				Mathf.Sin(angleRad)
			);
		}
		/// <summary>
		/// Subscription lasts only while enabled, so circle changes dispatched while disabled never
		/// reach this behaviour.
		/// </summary>
		void OnEnable() {
			EventDispatcher.Singleton.addEventHandler (EEventType.GravityCircleChange, EventDispatcher.EPriority.Indicator,
			                                                   onGravityCircleChangeEventHandler);
		}
		void OnDisable() {
			EventDispatcher.Singleton.removeEventHandler (EEventType.GravityCircleChange, EventDispatcher.EPriority.Indicator,
			                                              onGravityCircleChangeEventHandler);
		}
		public override void Initialize (IGroundedGameElement pTarget) {
			base.Initialize(pTarget);

			DefaultCircleColliderTransform = this.CircleColliderTransform;
			DefaultCircleCollider = this.CircleCollider;
			DefaultInsideCircle = this.InsideCircle;

			// Orients Target along its current radius before any Move, using the same angle
			// convention as Move.
			Vector3 vectorToCenter = pTarget.Position - this.CircleColliderTransform.position;
			float rotationAngleRad = Mathf.Atan2 (vectorToCenter.y, vectorToCenter.x);
			updateRotation (rotationAngleRad);

			// The action receives no previous circle and the current one as the new circle;
			// Uninitialize fills the same fields the other way round.
			var action = ActionPool<GravityCircleChangeAction>.GetAction ();
			action.Target = Target;
			action.PreviousCollider = null;
			action.PreviousColliderTransform = null;
			action.Collider = CircleCollider;
			action.ColliderTransform = CircleColliderTransform;
			action.Inside = InsideCircle;

			action.Start ();
		}
		public override void Uninitialize () {
			base.Uninitialize ();
			
			var action = ActionPool<GravityCircleChangeAction>.GetAction ();
			action.Target = Target;
			action.PreviousCollider = CircleCollider;
			action.PreviousColliderTransform = CircleColliderTransform;
			action.Collider = null;
			action.ColliderTransform = null;

			action.Start ();
		}

		public override void Move(Vector2 localDeltaMovement, float deltaTime,
		                          bool computeVerticalVelocityWithRealDisplacement = false,
		                          bool overrideGravityValue = false, float overridedGravityValue = 0.0f) {
			// On solid ground, downward local movement is dropped so Target does not press into
			// the circle.
			if (Target.IsGrounded && !Target.IntangibleGround && localDeltaMovement.y < 0.0f) {
				localDeltaMovement.y = 0.0f;
			}
			float targetDistToCenter = (Target.Position - this.CircleColliderTransform.position).magnitude;

			// Converts arc length to an angle by dividing by a radius: ForcedRadius when
			// ForceRadius is set, otherwise the collider radius or the real distance to the
			// centre. With x = 1 and radius 2 the angle changes by -0.5 rad, so positive x turns
			// clockwise.
			float movementAngleRad = -localDeltaMovement.x / (
				this.ForceRadius ? this.ForcedRadius : (
					this.IgnoreVerticalDistance ? CircleCollider.radius : targetDistToCenter));
			float initialAngleRad = Mathf.Atan2(
				Target.Position.y - this.CircleColliderTransform.position.y,
				Target.Position.x - this.CircleColliderTransform.position.x
			);

			float finalAngleRad = initialAngleRad + movementAngleRad;

			// Outside, positive y raises the distance; inside, it lowers it. The clamp keeps
			// Target on its side of the surface: outside with radius 5, distance 5.2 and y -0.5
			// gives 4.7, clamped to 5.
			targetDistToCenter += InsideCircle ? -localDeltaMovement.y : localDeltaMovement.y;
			targetDistToCenter = InsideCircle ? Mathf.Min(CircleCollider.radius, targetDistToCenter) : 
				Mathf.Max(CircleCollider.radius, targetDistToCenter);

			// here we need the actual target offset because of the inside (we need to be inside the circle)
			var localCircleOffset = new Vector3 (Mathf.Cos (finalAngleRad) * targetDistToCenter,
			                                    Mathf.Sin (finalAngleRad) * targetDistToCenter,
			                                    0.0f);

			// update position
			Target.Position = this.CircleColliderTransform.position + localCircleOffset;

			// Rotation z is the angle minus 90 degrees, so at 90 degrees (directly above the
			// centre) z is 0 and Target's up follows the radius outward.
			updateRotation (finalAngleRad);

			// Upward motion releases the ground; downward motion that ends on the surface after
			// the clamp grounds Target on the circle, but only when VerticalDetection is on.
			if (localDeltaMovement.y > 0.0f) {
				if (Target.IsGrounded)
					Target.ClearGround ();
			} else if (localDeltaMovement.y < 0.0f) {
				if (!Target.IsGrounded && ((this.InsideCircle ? (targetDistToCenter >= this.CircleCollider.radius) : 
				                            (targetDistToCenter <= this.CircleCollider.radius)))) {
					if (this.VerticalDetection) {
						Target.SetGround (this.CircleCollider.gameObject, this.CircleCollider, 0.0f, Vector2.zero, false);
					}
				}
			}

			// Gravity is rebuilt from the new offset on every move, which is what keeps it radial
			// as Target travels around the circle.
			this.GravityDirection = (Vector2)(this.InsideCircle ? localCircleOffset.normalized : -localCircleOffset.normalized);
			this.updateGravityPerpendicularDirection ();

			// A zero deltaTime, as used by WarpToGround, leaves the stored velocity untouched;
			// otherwise x velocity comes from the displacement and y either from the displacement
			// or from subtracting gravity again.
			if (deltaTime != 0.0f) {
				m_localVelocity.x = localDeltaMovement.x / deltaTime;

				if (computeVerticalVelocityWithRealDisplacement) {
					m_localVelocity.y = localDeltaMovement.y / deltaTime;
				} else {
					float trueGravity = overrideGravityValue ? overridedGravityValue : this.Gravity;
					m_localVelocity.y = (-(trueGravity * deltaTime)) + m_localVelocity.y;
				}
			}
			// Vertical velocity is zeroed whenever Target stands on solid ground, after the other
			// velocity updates.
			if (Target.IsGrounded && !Target.IntangibleGround) {
				m_localVelocity.y = 0.0f;
			}
		}
		private void updateRotation (float angleInRadians)
		{
			var currentAngles = Target.CachedTransform.eulerAngles;
			currentAngles.z = angleInRadians * Mathf.Rad2Deg - 90.0f;

			Target.CachedTransform.eulerAngles = currentAngles;
		}
		public override void CheckMovingPlatformAsGround (Collider2D movingGroundCollider, Vector2 movingGroundDeltaMovement)
		{
			
		}
		/// <summary>
		/// Applies the platform's world delta directly, without changing the angle, rotation or
		/// gravity.
		/// </summary>
		public override void MoveWithGround (Vector2 movingGroundDeltaMovement)
		{
			Target.Position += new Vector3 (movingGroundDeltaMovement.x, movingGroundDeltaMovement.y, 0.0f);
		}
		public override void PushedByGround (MovingGround ground, Collider2D groundCollider, Vector3 groundMovement)
		{

		}
		/// <summary>
		/// Events for other targets are ignored; when the new transform is missing, as Uninitialize
		/// announces, only the fields are replaced and gravity and rotation stay as they were.
		/// </summary>
		private void onGravityCircleChangeEventHandler(PankapuEventArgs args) {
			var gEvent = args.Event as GravityCircleChangeEvent;

			if (gEvent.Target == Target) {
				this.CircleColliderTransform = gEvent.ColliderTransform;
				this.CircleCollider = gEvent.Collider;
				this.InsideCircle = gEvent.Inside;

				if (this.CircleColliderTransform) {
					Vector3 vectorToCenter = (Target.Position - this.CircleColliderTransform.position);

					this.GravityDirection = (Vector2)(InsideCircle ? vectorToCenter.normalized : -vectorToCenter.normalized);
					float rotationAngleRad = Mathf.Atan2 (vectorToCenter.y, vectorToCenter.x);

					updateRotation (rotationAngleRad);
				}
			}
		}
	}
}
