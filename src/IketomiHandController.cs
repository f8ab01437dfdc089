/*
 * Drives a boss hand that moves around a circle collider, using its behaviour's speed factor and
 * override movements. Each compute step advances three independent phases. Follow target steers
 * the hand toward the enemy target's angle around the centre for a limited time. Back to air
 * raises the hand from the surface to a stored distance. Stomp runs an optional warning, then the
 * fall, then the ground hit with a camera shake and two stomp projectiles, an optional stay on the
 * ground, and finally back to air. The public methods start these phases or fire the hand's
 * weapons. The "goUp" animation event and the movement end events continue or close the phases.
 * m_initialVerticalDistance is written by both stomp and go-to-ground, and back to air returns the
 * hand to it.
 */
using UnityEngine;
using Pankapu.Helper;

namespace Pankapu
{
	public class IketomiHandController : RunnerBasicController<IketomiHand>
	{
		// Ref.
		public IketomiHandAnimator Animator;
		public CircleGravityBehaviour CircleGravityBehaviour;
		private float m_followTargetTimer;
		private float m_followTargetDuration;
		private float m_followTargetAngleOffset;
		private float m_initialVerticalDistance;
		private bool m_stompHasBeenGrounded;
		private bool m_backToAirMovementEnabled;
		private float m_backToAirMovementTimer;
		private bool m_stompStayOnGround;
		private float m_stompStayOnGroundDelay;
		private float m_stompStayOnGroundDelayTimer;
		private bool m_stompStayOnGroundDelayTimerEnabled;
		private bool m_stompWarningEnabled;
		private float m_stompWarningTimer;
		private float m_stompWarningTimerDuration;
		private bool m_stompPlayEndAnimation;
		private int m_horizontalMoveId;
		private int m_goToGroundID;

		// Params.
		public float SpawnTick = 5f; // secs
		public const string GO_UP_EVENT = "goUp";
		[Header("Stomp")]
		public float StompFallSpeed = 30f;
		public float StompGoUpDuration = 0.5f;

		protected override void Awake()
		{
			base.Awake();

			// This handler is subscribed in Awake and removed in OnDestroy, so animator events
			// arrive even while the component is disabled.
			Animator.AnimationEvent += onAnimatorEvent;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// The Unity object check skips unsubscribing when the animator is unassigned or
			// already destroyed.
			if (Animator)
			{
				Animator.AnimationEvent -= onAnimatorEvent;
			}
			Animator = null;
			CircleGravityBehaviour = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
		}

		/// <summary>
		/// Clears every phase flag, so compute runs no follow, back-to-air or stomp step. Timers
		/// are left alone because each start method resets its own.
		/// </summary>
		protected override void initializeVars()
		{
			IsFollowingTarget = false;
			BackToAirEnabled = false;
			m_backToAirMovementEnabled = false;
			GoToGroundEnabled = false;
			StompEnabled = false;
			m_stompStayOnGroundDelayTimerEnabled = false;
		}

		protected override void compute(float deltaTime)
		{
			// Follow target.
			if (IsFollowingTarget)
			{
				// Check end.
				if (m_followTargetTimer > m_followTargetDuration)
				{
					Behaviour.SpeedFactor = 0f;
					IsFollowingTarget = false;
				}
				else
				{
					m_followTargetTimer += Time.deltaTime;

					// Compute angle.
					Vector3 thisVector = Position - CircleGravityBehaviour.CircleColliderTransform.position;
					Vector3 targetVector = InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position - CircleGravityBehaviour.CircleColliderTransform.position;
					// Both angles are in degrees, measured at the circle centre. The offset aims
					// at a point shifted around the circle from the target.
					float targetAngle = Mathf.Atan2(targetVector.y, targetVector.x) * Mathf.Rad2Deg + m_followTargetAngleOffset;
					float thisAngle = Mathf.Atan2(thisVector.y, thisVector.x) * Mathf.Rad2Deg;
					// DeltaAngle gives the shortest signed difference: with this hand at 170 and
					// the target at -170, the result is 20, not -340.
					float angleDifference = Mathf.DeltaAngle(thisAngle, targetAngle);
					float sign = Mathf.Sign(angleDifference);
					// Inside a 10 degree band the speed factor is zero, so the hand stops near the
					// aim. Outside it, a positive difference gives -1 and a negative one gives 1.
					if (Mathf.Abs(angleDifference) > 10f)
					{
						Behaviour.SpeedFactor = -sign;
					}
					else
					{
						Behaviour.SpeedFactor = 0f;
					}
				}
			}

			// Back to air movement.
			if (BackToAirEnabled && m_backToAirMovementEnabled)
			{
				m_backToAirMovementTimer += deltaTime;
				float ratio = Math.Linear(m_backToAirMovementTimer, 0f, 1f, StompGoUpDuration, true);
				float distance = Vector3.Distance(Position, CircleGravityBehaviour.CircleColliderTransform.position);
				// The rise ends once the hand is within 0.01 of the stored distance or beyond it.
				// Ending it also closes the stomp and zeroes the velocity.
				if (distance - m_initialVerticalDistance > -0.01f)
				{
					m_backToAirMovementEnabled = false;
					BackToAirEnabled = false;
					StompEnabled = false;
					Behaviour.LocalVelocity = Vector2.zero;
				}
				else
				{
					// The radius is interpolated from the collider surface to the stored distance:
					// with radius 4, a stored distance of 10 and a ratio of 0.5, it is 7.
					float newRadius = CircleGravityBehaviour.CircleCollider.radius + (m_initialVerticalDistance - CircleGravityBehaviour.CircleCollider.radius) * ratio;
					Vector3 newPosition = CircleGravityBehaviour.CircleColliderTransform.position - (Vector3)CircleGravityBehaviour.GravityDirection * newRadius;
					float deltaDistance = Vector3.Distance(newPosition, Position);
					// The velocity is this step's gap divided by deltaTime, along local y, so the
					// hand covers that gap in one step.
					Behaviour.LocalVelocity = new Vector2(0f, deltaDistance) / deltaTime;
				}
			}

			// Stomp.
			if (StompEnabled)
			{
				if (m_stompWarningEnabled)
				{
					m_stompWarningTimer += deltaTime;
					// When the warning ends, the fall starts, and startStompMovement passes false
					// because a warning was played.
					if (m_stompWarningTimer > m_stompWarningTimerDuration)
					{
						startStompMovement(false);
						m_stompWarningEnabled = false;
					}
				}

				// Stay on ground delay.
				if (m_stompStayOnGroundDelayTimerEnabled)
				{
					m_stompStayOnGroundDelayTimer += deltaTime;
					// After the delay, the end animation plays and back to air is enabled. The
					// actual rise waits for the "goUp" animation event, which sets
					// m_backToAirMovementEnabled.
					if (m_stompStayOnGroundDelayTimer > m_stompStayOnGroundDelay)
					{
						Animator.PlayStompEnd();
						m_stompStayOnGroundDelayTimerEnabled = false;
						BackToAirEnabled = true;
					}
				}

				// m_stompHasBeenGrounded makes the ground hit fire once per stomp. The check is
				// also skipped once back to air has started.
				if (!BackToAirEnabled && Target.IsGrounded && !m_stompHasBeenGrounded)
				{
					m_stompHasBeenGrounded = true;

					// Shake camera.
					CameraShakeAction cameraShakeAction = ActionPool<CameraShakeAction>.GetAction();
					cameraShakeAction.Target = InSceneSingleton<GameManager>.Singleton.MainCamera;
					cameraShakeAction.Amount = new Vector2(0.5f, 0.5f);
					cameraShakeAction.Duration = 0.1f;
					cameraShakeAction.Start();

					// The thrower is used twice with opposite Direction values, so projectiles
					// leave in both directions. Direction stays at -1 afterwards.
					Actor.StompProjectileThrower.Direction = 1f;
					Actor.StompProjectileThrower.Use();
					Actor.StompProjectileThrower.Direction = -1f;
					Actor.StompProjectileThrower.Use();

					Animator.PlayStompGroundHit();

					// Stay on ground?
					if (m_stompStayOnGround)
					{
						m_stompStayOnGroundDelayTimerEnabled = true;
						m_stompStayOnGroundDelayTimer = 0f;
					}
					else
					{
						// Go on air?
						if (m_stompPlayEndAnimation)
						{
							Animator.PlayStompEnd();
						}
						else
						{
							m_backToAirMovementEnabled = true;
							m_backToAirMovementTimer = 0f;
						}
						BackToAirEnabled = true;
					}
				}
			}
		}

		// Horizontal movement.
		public bool HorizontalMovementEnabled { get; private set; }
		public void HorizontalMove(float angle, float duration, Math.EEasingType easing)
		{
			HorizontalMovementEnabled = true;
			// Converts degrees to an arc length on the collider: 90 degrees on radius 4 gives
			// about 6.28.
			float value = angle * CircleGravityBehaviour.CircleCollider.radius * Mathf.Deg2Rad;
			m_horizontalMoveId = Behaviour.StartOverrideHorizontalMovement(value, duration, false, easing);
			Behaviour.OverrideHorizontalMovementEnd += onHorizontalMovementEndedEventHandler;
		}

		private void onHorizontalMovementEndedEventHandler(object sender, System.EventArgs e)
		{
			// The end event is shared by every horizontal override, so only the end of this call's
			// movement clears the flag and unsubscribes.
			if (Behaviour.HorizontalMovementID == m_horizontalMoveId)
			{
				Behaviour.OverrideHorizontalMovementEnd -= onHorizontalMovementEndedEventHandler;
				HorizontalMovementEnabled = false;
			}
		}

		// Follow target.
		public bool IsFollowingTarget { get; private set; }
		public void FollowTarget(float duration, float angleOffset)
		{
			// A call made while already following is ignored, so it neither restarts the timer nor
			// changes the offset.
			if (IsFollowingTarget)
			{
				return;
			}

			IsFollowingTarget = true;
			m_followTargetTimer = 0f;
			m_followTargetDuration = duration;
			m_followTargetAngleOffset = angleOffset;
		}

		// Stomp.
		public bool StompEnabled { get; private set; }
		/// <summary>
		/// With playWarning, compute starts the fall after warningDuration; otherwise the fall
		/// starts immediately. After the hit, stayOnGround holds the hand for stayOnGroundDelay.
		/// Without it, playEndAnimation chooses between waiting for "goUp" and rising at once.
		/// </summary>
		public void Stomp(bool stayOnGround, float stayOnGroundDelay, bool playWarning, float warningDuration, bool playEndAnimation)
		{
			Target.ClearGround();

			m_stompHasBeenGrounded = false;
			m_stompStayOnGroundDelayTimerEnabled = false;
			m_stompStayOnGround = stayOnGround;
			m_stompStayOnGroundDelay = stayOnGroundDelay;
			StompEnabled = true;
			BackToAirEnabled = false;
			m_stompWarningEnabled = playWarning;
			m_stompWarningTimer = 0f;
			m_stompWarningTimerDuration = warningDuration;
			m_stompPlayEndAnimation = playEndAnimation;
			if (playWarning)
			{
				Animator.PlayStompWarning();
			}
			else
			{
				startStompMovement(true);
			}
		}

		private void startStompMovement(bool noWarning)
		{
			// Stores the distance from the centre before the fall; back to air later returns the
			// hand to it.
			m_initialVerticalDistance = Vector3.Distance(Position, CircleGravityBehaviour.CircleColliderTransform.position);
			Behaviour.StartOverrideVerticalMovement(-StompFallSpeed, -StompFallSpeed, 200f, true, Math.EEasingType.ExponentialIn);
			// The landing is detected in compute through Target.IsGrounded, not by a movement end
			// event.
			Animator.PlayStompCharge(noWarning, false);
		}

		// Projectile laser.
		public void StartCircleProjectileLaserAttack()
		{
			Actor.CircleProjectileLaser.Use();
		}

		public void EndCircleProjectileLaserAttack()
		{
			Actor.CircleProjectileLaser.EndAttack(false);
		}

		// Circle projectile.
		public void ThrowCircleProjectile(float verticalOffset, float direction, bool bothDirection = true)
		{
			// First side.
			Vector3 localPosition = Actor.CircleProjectileThrower.LocalPosition;
			// Only the y of the thrower's local position is replaced. The thrower keeps it, and
			// its Direction, for later throws.
			localPosition.y = verticalOffset;
			Actor.CircleProjectileThrower.LocalPosition = localPosition;
			Actor.CircleProjectileThrower.Direction = direction;
			Actor.CircleProjectileThrower.Use();

			// Second side.
			if (bothDirection)
			{
				Vector3 localPosition2 = Actor.CircleProjectileThrower.LocalPosition;
				localPosition2.y = verticalOffset;
				Actor.CircleProjectileThrower.LocalPosition = localPosition2;
				Actor.CircleProjectileThrower.Direction = -direction;
				Actor.CircleProjectileThrower.Use();
			}
		}

		// Meteor.
		public void ThrowMeteor()
		{
			Actor.MeteorThrower.Use();
		}

		public void ClearMeteorPuddle()
		{
			// Every puddle returned by the scene search is faded. FadeOut ignores puddles already
			// fading.
			IketomiHandMeteorPuddle[] puddles = FindObjectsOfType<IketomiHandMeteorPuddle>();
			foreach (IketomiHandMeteorPuddle puddle in puddles)
			{
				puddle.FadeOut();
			}
		}

		// Go to ground.
		public bool GoToGroundEnabled { get; private set; }
		public void GoToGround(bool lookingToTheRight)
		{
			GoToGroundEnabled = true;
			LookingToTheRight = lookingToTheRight;
			// Stores the distance from the centre, as a stomp does, so a later back to air can
			// return to it.
			m_initialVerticalDistance = Vector3.Distance(Position, CircleGravityBehaviour.CircleColliderTransform.position);
			m_goToGroundID = Behaviour.StartOverrideVerticalMovement(-StompFallSpeed, -StompFallSpeed, 200f, true, Math.EEasingType.Linear);
			// Unlike a stomp, go-to-ground ends through the vertical movement end event, matched
			// by its movement id.
			Behaviour.OverrideVerticalMovementEnd += onGoToGroundMovementEndedEventHandler;
			Animator.PlayStompCharge(true, true);
		}

		private void onGoToGroundMovementEndedEventHandler(object sender, System.EventArgs e)
		{
			// Is it the right movement?
			if(Behaviour.VerticalMovementID == m_goToGroundID)
			{
				// Shake camera.
				if (!Target.IsDead)
				{
					CameraShakeAction cameraShakeAction = ActionPool<CameraShakeAction>.GetAction();
					cameraShakeAction.Target = InSceneSingleton<GameManager>.Singleton.MainCamera;
					cameraShakeAction.Amount = new Vector2(0.5f, 0.5f);
					cameraShakeAction.Duration = 0.1f;
					cameraShakeAction.Start();
				}

				Behaviour.OverrideVerticalMovementEnd -= onGoToGroundMovementEndedEventHandler;
				GoToGroundEnabled = false;
			}
		}

		// Back to air.
		public bool BackToAirEnabled { get; private set; }
		/// <summary>
		/// Only plays the end animation and enables the phase. The rise itself starts when the
		/// "goUp" event sets m_backToAirMovementEnabled.
		/// </summary>
		public void BackToAir()
		{
			Animator.PlayStompEnd();
			BackToAirEnabled = true;
			m_backToAirMovementTimer = 0f;
		}

		// Event handlers.
		private void onDespawnStartEventHandler(PankapuEventArgs args)
		{
			DespawnStartEvent ev = args.Event as DespawnStartEvent;
			if (ev.Target == Target)
			{
				// Iterating from the end means that entries removed from AliveMeteors during
				// EndAttack don't skip any unvisited meteor.
				for (int i = Actor.MeteorThrower.AliveMeteors.Count - 1; i >= 0; --i)
				{
					Actor.MeteorThrower.AliveMeteors[i].EndAttack(false);
				}
				ClearMeteorPuddle();
				Behaviour.StopOverrideHorizontalMovement();
				Behaviour.StopOverrideVerticalMovement();
			}
		}

		private void onAnimatorEvent(Spine.TrackEntry trackEntry, Spine.Event e)
		{
			if (e.Data.Name == GO_UP_EVENT)
			{
				m_backToAirMovementEnabled = true;
				m_backToAirMovementTimer = 0f;
			}
		}
	}
}
