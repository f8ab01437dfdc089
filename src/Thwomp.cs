using UnityEngine;
using UnityEngine.Serialization;
using FMODUnity;
using PA = Pankapu.Helper.Math;

namespace Pankapu
{
	/// <summary>
	/// Specific thwump element.
	/// </summary>
	public class Thwomp : SequencerItem
	{
		/// <summary>
		/// The flag for indicating if movement magnitude should be computed according to target position.
		/// </summary>
		[FormerlySerializedAs("AutoComputeTargetPosition")]
		public bool AutoComputeMagnitude = true;

		/// <summary>
		/// The forward easing.
		/// </summary>
		[FormerlySerializedAs("FallEasing")]
		public PA.EEasingType ForwardEasing;

		/// <summary>
		/// The backward easing.
		/// </summary>
		[FormerlySerializedAs("BackEasing")]
		public PA.EEasingType BackwardEasing;

		/// <summary>
		/// The movement direction vector.
		/// </summary>
		public Vector3 MovementDirection = Vector3.down;

		/// <summary>
		/// The movement magnitude when going forward.
		/// </summary>
		public float MovementMagnitude = 5f;

		/// <summary>
		/// The movement speed when going forward.
		/// </summary>
		[FormerlySerializedAs("FallSpeed")]
		public float ForwardSpeed = 15f;

		/// <summary>
		/// The movement speed when going backward.
		/// </summary>
		[FormerlySerializedAs("BackSpeed")]
		public float BackwardSpeed = 5f;

		/// <summary>
		/// The offset applied to thwomp physics collider height.
		/// </summary>
		public float ColliderDamageOffset = 0.01f;

		/// <summary>
		/// The ground representing the fall platform.
		/// </summary>
		public MovingGround ThwompGround;

		/// <summary>
		/// The body collider.
		/// </summary>
		public BoxCollider2D Collider;

		/// <summary>
		/// The collision mask.
		/// </summary>
		public LayerMask Collision;

		/// <summary>
		/// The body visibility checker.
		/// </summary>
		public RendererVisibility BodyVisibility;

		/// <summary>
		/// The smoke prefab instanciated when impacting.
		/// </summary>
		public GameObject Smoke;

		/// <summary>
		/// The shake duration.
		/// </summary>
		[Header("Shake")]
		public float ShakeDuration = 0.5f;

		/// <summary>
		/// The shake amount.
		/// </summary>
		public Vector2 ShakeAmount = new Vector2(0.05f, 0.05f);

		/// <summary>
		/// True to enable camera shake.
		/// </summary>
		[Header("Camera")]
		public bool EnableCameraShake =  true;

		/// <summary>
		/// The camera shake amount.
		/// </summary>
		public float CameraShakeAmount = 0.2f;

		/// <summary>
		/// The camera shake maximum distance.
		/// </summary>
		public float CameraShakeMaxDistance = 15.0f;

		/// <summary>
		/// True to enable smoke when impact.
		/// </summary>
		[Header("Smoke")]
		public bool EnableSmoke = true;

		/// <summary>
		/// True to enable impact sound.
		/// </summary>
		[Header("Sound")]
		public bool EnableImpactSound = true;

		/// <summary>
		/// Sound emitter for impact.
		/// </summary>
		public StudioEventEmitter ImpactEmitter;

		/// <summary>
		/// True when the tween behind the thwomp is enabled.
		/// </summary>
		private bool m_tweenEnabled;

		/// <summary>
		/// The tween easing used for moving.
		/// </summary>
		private PA.EEasingType m_tween;

		/// <summary>
		/// The timer progress for all purposes. 
		/// </summary>
		private float m_timerProgress;

		/// <summary>
		/// The current duration of the movement.
		/// </summary>
		private float m_duration;

		/// <summary>
		/// The position from which the tween will start.
		/// </summary>
		private Vector3 m_startPosition;

		/// <summary>
		/// The position to reach at the end.
		/// </summary>
		private Vector3 m_endPosition;

		/// <summary>
		/// True when is shaking.
		/// </summary>
		private bool m_isShaking;

		/// <summary>
		/// Timer for shaking.
		/// </summary>
		private float m_isShakingTimer;

		/// <summary>
		/// True to stomp on impact.
		/// </summary>
		private bool m_isStomping;

		/// <summary>
		/// Gets a value indicating whether this <see cref="Pankapu.Thwomp"/> is a generator.
		/// </summary>
		/// <value><c>true</c> if is generator; otherwise, <c>false</c>.</value>
		public override bool IsGenerator
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Gets or sets the initial position.
		/// </summary>
		/// <value>The initial position.</value>
		public Vector3 InitialPosition
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets the position.
		/// </summary>
		/// <value>The position.</value>
		public override Vector3 Position
		{
			get
			{
				return base.Position;
			}
			set
			{
				// Passing the displacement to the ground before moving lets it carry or check its
				// grounded elements. Every move of the thwomp must therefore go through this
				// setter.
				Vector3 diff = value - Position;
				ThwompGround.checkMovement(diff);
				base.Position = value;
			}
		}

		/// <summary>
		/// Called on awake.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			// The resting position is captured once at Awake. Forward and return movements are
			// both relative to it.
			InitialPosition = Position;
			WarningBeforeEnableStart += onEnabledWarningEventHandler;
			DisabledFromSequence += onDisabledFromSequenceEventHandler;
		}

		/// <summary>
		/// Recomputes the duraction of before enabled.
		/// </summary>
		public override void ComputeDurations()
		{
			base.ComputeDurations();
			computeBeforeEnabledDuration();
		}

		/// <summary>
		/// Computes the before enabled duration.
		/// </summary>
		private void computeBeforeEnabledDuration()
		{
			// The warning must last long enough to travel and shake. For example, magnitude 5,
			// speed 15 and shake 0.5 give about 0.83 s. A ForwardSpeed of zero makes this value
			// infinite.
			BeforeEnabledDuration = MovementMagnitude / ForwardSpeed + ShakeDuration;
		}

		/// <summary>
		/// Returns true if the element must run during PhysicPreRun step.
		/// </summary>
		/// <value><c>true</c> if has physic pre run; otherwise, <c>false</c>.</value>
		public override bool HasPhysicPreRun
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Does physic pre run.
		/// </summary>
		public override void PhysicPreRun()
		{
			base.PhysicPreRun();

			if (m_isShaking)
			{
				m_isShakingTimer += Time.deltaTime;
				// Once the shake ends, the position snaps back to the shake origin before the
				// tween starts. The tween's clock still includes the time already elapsed at
				// warning.
				if (m_isShakingTimer > ShakeDuration)
				{
					m_isShaking = false;
					m_tweenEnabled = true;
					Position = m_startPosition;
				}
				else
				{
					Vector2 insideCircle = Random.insideUnitCircle;
					Vector3 currentPosition = m_startPosition;
					currentPosition.x += insideCircle.x * ShakeAmount.x;
					currentPosition.y += insideCircle.y * ShakeAmount.y;
					Position = currentPosition;
				}
			}
			if (m_tweenEnabled)
			{
				m_timerProgress += Time.deltaTime;
				float progress = PA.Ease(m_tween, m_timerProgress, 0f, 1f, m_duration);
				Vector3 currentPosition = Vector3.Lerp(m_startPosition, m_endPosition, progress);
				Position = currentPosition;
				// The tween only stops when the eased value is exactly 1, so the ease function
				// must clamp its output at the duration.
				if (progress == 1f)
				{
					// If it's stomping, do shake.
					if (m_isStomping)
					{
						if (EnableCameraShake)
						{
							float distance = Vector2.Distance(Player.Singleton.Position, Position);
							if (distance < CameraShakeMaxDistance)
							{
								// The strength falls off linearly with distance: at 5 units with a
								// maximum of 15, the strength is about 0.67.
								float shakeStrenght = 1 - distance / CameraShakeMaxDistance;
								// The camera shake uses fixed values here; CameraShakeAmount is
								// not read.
								GameManager.Singleton.MainCamera.ShakeShakeShake(new Vector2(0.0f, shakeStrenght * 0.2f), 0.15f);
							}
						}

						if (EnableSmoke)
						{
							// The smoke object is only activated, never deactivated, so it must
							// handle resetting itself.
							Smoke.SetActive(true);
						}                    

						if (EnableImpactSound)
						{
							ImpactEmitter.Play();
						}
					}

					m_tweenEnabled = false;
				}
			}
		}

		/// <summary>
		/// Called when the element is disabled from the sequence.
		/// </summary>
		/// <param name="source">Source of the event.</param>
		/// <param name="args">Arguments of the event.</param>
		private void onDisabledFromSequenceEventHandler(SequencerItem source, SequencerItem.DisabledEventArgs args)
		{
			m_isShaking = false;
			m_isStomping = false;

			m_tween = BackwardEasing;
			m_timerProgress = args.TimeElapsed;

			m_startPosition = Position;    
			m_endPosition = InitialPosition;
			// The return time comes from the distance actually left to travel, so a thwomp
			// interrupted mid-fall returns proportionally faster.
			m_duration = Vector3.Distance(m_endPosition, m_startPosition) / BackwardSpeed;

			// A zero distance leaves the tween off; otherwise Ease would divide by a zero
			// duration.
			m_tweenEnabled = m_duration > 0f;
		}

		/// <summary>
		/// Called when element warning before enabled the element.
		/// </summary>
		/// <param name="source">Source of the event.</param>
		/// <param name="args">Arguments of the event.</param>
		private void onEnabledWarningEventHandler(SequencerItem source, SequencerItem.EnabledEventArgs args)
		{
			// If the warning arrives after the shake window has already passed, the shake is
			// skipped and the fall starts immediately.
			m_isShaking = args.TimeElapsed < ShakeDuration;
			m_isShakingTimer = 0f;

			m_isStomping = true;

			m_tween = ForwardEasing;
			m_timerProgress = args.TimeElapsed;

			m_startPosition = Position;
			m_endPosition = InitialPosition + MovementDirection * MovementMagnitude;
			m_duration = Vector3.Distance(m_endPosition, m_startPosition) / ForwardSpeed;

			// While shaking, the tween stays off; PhysicPreRun enables it when the shake ends.
			m_tweenEnabled = m_duration > 0f && !m_isShaking;
		}
	}
}
