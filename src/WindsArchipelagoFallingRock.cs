/*
 * Adds a ground shadow, body rotation, sounds and an impact animation to a MovingObstacle.
 * Initialize resets the body to its static animation, places the shadow at the end point's height
 * and starts a short fade-in. progress scales the shadow and turns the body as the fall advances.
 * End shakes the camera according to distance, plays the impact sound and explosion animation, and
 * disables the rock once that animation completes.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

namespace Pankapu
{
	/// <summary>
	/// Falling rock obstacle with a shadow on the ground.
	/// </summary>
	public class WindsArchipelagoFallingRock : MovingObstacle
	{
        public SkeletonAnimation Body;
		public Transform Shadow;
		public SpriteRenderer ShadowRenderer;

		[Header("Sounds")]
		public FMODUnity.StudioEventEmitter FallEmitter;
		public FMODUnity.StudioEventEmitter ImpactEmitter;

		/// <summary>
		/// The shadow's authored scale, used as the base for the size set in progress.
		/// </summary>
		private Vector3 m_initialScale;

		private bool m_spawnShadowTimerEnabled;
		private float m_spawnShadowTimer;
		/// <summary>
		/// Length of the shadow fade-in in seconds; End also uses it to scale the camera shake.
		/// </summary>
		private const float m_spawnShadowTimerDuration = 0.2f;

		private float m_spawnShadowTargetAlpha;

		private Transform m_bodyTransform;

		private const string ANIMATION_NAME_STATIC = "static";
		private const string ANIMATION_NAME_EXPLOSION = "explosion";

		/// <summary>
		/// Awake this instance.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			m_initialScale = Shadow.localScale;
            m_bodyTransform = Body.GetComponent<Transform>();
		}

		/// <summary>
		/// Event callback called when the behaviour is destroyed.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

            Body = null;
			Shadow = null;
			ShadowRenderer = null;

			FallEmitter = null;
			ImpactEmitter = null;

			m_bodyTransform = null;
		}

		/// <summary>
		/// Initialize the specified OPTIONAL alreadyElapsedTime.
		/// </summary>
		/// <param name="alreadyElapsedTime">Already elapsed time. (default: 0f).</param>
		public override void Initialize(float alreadyElapsedTime)
		{
			base.Initialize(alreadyElapsedTime);

            // Skipped when the skeleton has no animation state yet.
            if (Body.state != null)
            {
                Body.state.SetAnimation(0, ANIMATION_NAME_STATIC, false);
            }

			Shadow.position = new Vector3(Shadow.position.x, EndPosition.y, Shadow.position.z);
			Shadow.gameObject.SetActive(true);
			// The shadow's current alpha is kept as the fade target before it is zeroed.
			m_spawnShadowTargetAlpha = ShadowRenderer.color.a;
			ShadowRenderer.color = new Color(ShadowRenderer.color.r, ShadowRenderer.color.g, ShadowRenderer.color.b, 0f);
			m_spawnShadowTimerEnabled = true;
			// Seeding the timer with the elapsed time lets a rock that starts late show a partly
			// or fully faded-in shadow at once.
			m_spawnShadowTimer = alreadyElapsedTime;

			FallEmitter.Play();
		}

		/// <summary>
		/// Run this instance.
		/// </summary>
		public override void Run()
		{
			base.Run();

			if (m_spawnShadowTimerEnabled)
			{
				m_spawnShadowTimer += Time.deltaTime;

				// Alpha ramps linearly to the target. With a target of 0.8, 0.1 s in gives 0.4,
				// and Min caps it at the target after 0.2 s.
				ShadowRenderer.color = new Color(ShadowRenderer.color.r, ShadowRenderer.color.g, ShadowRenderer.color.b, Mathf.Min(1f, m_spawnShadowTimer / m_spawnShadowTimerDuration) * m_spawnShadowTargetAlpha);

				if (m_spawnShadowTimer > m_spawnShadowTimerDuration)
				{
					m_spawnShadowTimerEnabled = false;
				}
			}
		}

		/// <summary>
		/// Progress the specified p.
		/// </summary>
		/// <param name="p">P.</param>
		protected override void progress(float p)
		{
			base.progress(p);

			// The shadow never shrinks below 60% of its initial scale: p 0.3 gives 0.6 and p 0.8
			// gives 0.8.
			float shadowProgress = Mathf.Max(0.6f, p);
			Shadow.localScale = m_initialScale * shadowProgress;
			// Re-pinned at every step so the shadow stays at the landing height while the rock
			// moves.
			Shadow.position = new Vector3(Shadow.position.x, EndPosition.y, Shadow.position.z);

            // The body turns from -90 degrees at p 0, through -45 at p 0.5, to upright at p 1.
            m_bodyTransform.eulerAngles = new Vector3(0f, 0f, -90f + 90f * p);
		}

		/// <summary>
		/// End this instance.
		/// </summary>
		protected override void End()
		{
			base.End();

			float dist = Vector2.Distance((Vector2)InSceneSingleton<GameManager>.Singleton.MainCharacter.Position, (Vector2)Position);
			// The camera shakes only within 15 units of the main character, weakening linearly
			// with distance. At 6 units the strength is 0.6, giving a vertical amplitude of 0.6 x
			// 0.2 = 0.12 for 0.15 s.
			if (dist < 15f)
			{
				float distProgress = 1f - dist / 15f;
				InSceneSingleton<GameManager>.Singleton.MainCamera.ShakeShakeShake(new Vector2(0f, distProgress * m_spawnShadowTimerDuration), 0.15f);
			}

			FallEmitter.Stop();
			ImpactEmitter.Play();

            m_bodyTransform.eulerAngles = new Vector3(0f, 0f, 0f);
            Body.state.SetAnimation(0, ANIMATION_NAME_EXPLOSION, false);
            // The handler removes itself on the first completion, so disable runs once per impact.
            Body.state.Complete += onBodyAnimationCompleteEventHandler;

			Shadow.gameObject.SetActive(false);
		}

		/// <summary>
		/// Callback to handle body animation complete events.
		/// </summary>
		private void onBodyAnimationCompleteEventHandler(TrackEntry trackEntry)
		{
			Body.state.Complete -= onBodyAnimationCompleteEventHandler;

			disable();
		}

    }
}
