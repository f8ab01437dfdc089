/*
 * A mushroom platform that can only be stood on while its LightChecker reports IsLit. Lighting
 * enables the ground collider and plays pop animations, and darkening plays depop animations and
 * clears whatever stands on it. While nothing is grounded, PhysicPreRun bobs it on a sine wave
 * with a random phase and period. Landing on the cap starts a short dip and rebound, and
 * afterwards the platform eases back to its idle height before bobbing again.
 */
using UnityEngine;

using Spine.Unity;
using Pankapu.Helper;

using FMODUnity;

namespace Pankapu 
{                                                          
	public class UnderTheRootsMushroomLightPlatform : MovingGround
	{
		public LightChecker LightChecker;

		public Collider2D GroundCollider;
		public SkeletonAnimation Base;
		public SkeletonAnimation Cap;

		public Rect LightEffectArea = new Rect(0, 0, 2, 1);

		public string Size = "200";

		[Header("Sounds")]
		public StudioEventEmitter PopEmitter;

		public float IdlePositionOffset = 0.04f;

		public float IdleLoopMinDuration = 5;
		public float IdleLoopMaxDuration = 6;

		private bool m_timerEnabled;
		
		private float m_timerProgress = 0f;
		private float m_timerDuration;

		private float m_startPosition;

		public float GoingDownDuration = 0.05f;
		public float GoingUpDuration = 0.2f;
		public float PositionOffset = -0.08f;

		private bool m_goToIdleOriginPosition;
		private float m_goToIdleOriginPositionStart;
		private float m_goToIdleOriginPositionOffset;

		private float m_idlePositionOrigin;
		private float m_idleRandomOffset;
		private float m_idleLoopDuration;

		public bool IsLit
		{
			set
			{
				GroundCollider.enabled = value;
				if (value)
				{
					PopEmitter.Play();
					// Animation names are built from Size. For example, the default "200" gives
					// "OK_pop 200_base" for the base.
					Base.state.SetAnimation(0, "OK_pop " + Size + "_base", false);
					Cap.state.SetAnimation(0, "OK_pop " + Size, false);

					// The cap's animation state is updated once before the cap is shown, so its
					// first visible frame uses the pop animation.
					Cap.Update();
					Cap.gameObject.SetActive(true);
				}
				else
				{
					Base.state.SetAnimation(0, "OK_depop " + Size + "_base", false);
					Base.state.AddAnimation(0, "OK_static_base", true, 0);

					Cap.state.SetAnimation(0, "OK_depop " + Size, false);
				}

				if (!value)
				{
					// Clearing grounded elements when the light goes out stops actors from staying
					// attached to a platform whose collider is now off.
					ClearGroundedElements();
				}
			}
		}

		protected override void Awake()
		{
			base.Awake();

			m_idlePositionOrigin = this.Position.y;
			// A random phase and period per instance keep neighbouring mushrooms from bobbing in
			// step.
			m_idleRandomOffset = Random.Range(0, 2 * Mathf.PI);
			m_idleLoopDuration = Random.Range(IdleLoopMinDuration, IdleLoopMaxDuration);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			LightChecker = null;
			GroundCollider = null;
			Base = null;
			Cap = null;
			PopEmitter = null;
		}

		protected override void Start()
		{
			base.Start();

			Cap.gameObject.SetActive(false);

			LightChecker.IsLitChanged += OnLitChangedEventHandler;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Display, OnGroundChangeEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Display, OnGroundChangeEventHandler);
		}


		public override bool HasPhysicPreRun 
		{ 
			get 
			{ 
				return true; 
			} 
		}

		public override void PhysicPreRun()
		{
			base.PhysicPreRun();

			if (m_timerEnabled)
			{
				m_timerProgress += Time.deltaTime;

				// The angle goes from 0 to π/2 over GoingDownDuration, then from π/2 to π over
				// GoingUpDuration. Its sine rises to 1 and falls back, so the platform dips by
				// PositionOffset and returns. For example, 0.025 s into a 0.05 s descent gives
				// π/4, a sine of 0.707, and an offset of about -0.057.
				float rotationValue = m_timerProgress < GoingDownDuration ? 
										(Mathf.PI / 2f) * m_timerProgress / GoingDownDuration :
										(Mathf.PI / 2f) + ((Mathf.PI / 2f) * (m_timerProgress - GoingDownDuration) / GoingUpDuration);

				// Past π the sine turns negative, and the Max with 0 keeps the platform from
				// rising above its starting height.
				float offsetMultiplier = Mathf.Max(0, Mathf.Sin(rotationValue));

				this.Position = new Vector3(this.Position.x, m_startPosition + offsetMultiplier * PositionOffset, this.Position.z);
				
				if (m_timerProgress > m_timerDuration)
				{
					m_timerEnabled = false;
					m_timerProgress = 0;

					m_goToIdleOriginPosition = true;
					m_goToIdleOriginPositionStart = this.Position.y;
					// The return starts from wherever the bounce ended and heads to the idle
					// origin recorded in Awake.
					m_goToIdleOriginPositionOffset = m_idlePositionOrigin - m_goToIdleOriginPositionStart;
				}
			}
			else if (m_groundedElements.Count == 0)
			{
				m_timerProgress += Time.deltaTime;
				if (m_goToIdleOriginPosition)
				{
					// The return eases out over 0.3 s. The Min with 1 makes the percent reach
					// exactly 1, so the equality check below can end this phase.
					float percent = Mathf.Min(1, Math.EaseOutCubic(m_timerProgress, 0, 1, 0.3f));

					this.Position = new Vector3(this.Position.x, m_goToIdleOriginPositionStart + m_goToIdleOriginPositionOffset * percent, this.Position.z);

					if (percent == 1)
					{
						m_timerProgress = 0;
						m_goToIdleOriginPosition = false;
					}
				}
				else
				{
					// Idle bobbing uses PositionOffset as its amplitude, with a period of
					// m_idleLoopDuration seconds.
					float loopValue = m_idleRandomOffset + (m_timerProgress / m_idleLoopDuration) * Mathf.PI * 2f;
					float multiplier = Mathf.Sin(loopValue);
					this.Position = new Vector3(this.Position.x, m_idlePositionOrigin + multiplier * PositionOffset, this.Position.z);
				}
			}
		}

		private void OnLitChangedEventHandler(object sender, System.EventArgs e)
		{
			IsLit = LightChecker.IsLit;
		}

		private void OnGroundChangeEventHandler(PankapuEventArgs args)
		{
			GroundChangeEvent gcEvent = args.Event as GroundChangeEvent;
			// A landing on the cap starts a bounce only when none is already running. The idle
			// phase is reset to 0, so bobbing resumes from the origin.
			if (gcEvent.NewGround == this.Cap.gameObject && !m_timerEnabled)
			{
				m_startPosition = this.Position.y;
				m_timerEnabled = true;
				m_idleRandomOffset = 0;
				m_timerProgress = 0;
				m_timerDuration = GoingDownDuration + GoingUpDuration;
			}
		}
	}
}
