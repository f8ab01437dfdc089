/*
 * Animates a breaking platform's sprites in step with a BreakingPlatform's events. Start records
 * each sprite's rest position with a random bob amplitude and speed, then subscribes to the
 * platform. While a break is under way, PhysicPreRun jitters the platform around the position it
 * had when the break began; otherwise it bobs each sprite on two sine waves. Breaking hides the
 * sprites, and the end of respawn shows them again at rest, with effects and sounds at break start
 * and near the end of respawn.
 */
using UnityEngine;

namespace Pankapu
{
    /// <summary>
	/// Visuals of a breaking platform: floating pieces, shaking,
	/// break and respawn effects.
	/// </summary>
	public class WindsArchipelagoBreakingPlatform : GameElement
	{
		public BreakingPlatform Platform;
		public SpriteRenderer[] Renderers;
        public GameObject BreakFX;
		public GameObject RespawnFX;

		[Header("Sounds")]
		public FMODUnity.StudioEventEmitter PopEmitter;
		public FMODUnity.StudioEventEmitter DepopEmitter;

		private TransformInfo[] m_rendererTransforms;

		public Vector2 FloatingMinOffset = new Vector2(0.05f, 0.05f);
		public Vector2 FloatingMaxOffset = new Vector2(0.1f, 0.1f);
		public float FloatingMinPhaseSpeed = 1f;
        public float FloatingMaxPhaseSpeed = 2f;

		/// <summary>
		/// Per-sprite float state. StartPosition is the local rest position that bobbing and
		/// respawn resets are measured from.
		/// </summary>
		private class TransformInfo
		{
			public Transform Transform;
			public Vector3 StartPosition;
			public Vector2 FloatingOffset;
			public Vector2 FloatingPhaseSpeed;
            public Vector2 FloatingCurrentPhase = Vector2.zero;
		}

		private bool m_isShaking;
		public Vector2 MaxShake = new Vector2(0.03f, 0.03f);
		/// <summary>
		/// The platform's local position when the break began; it is the centre of the shake.
		/// </summary>
		private Vector3 m_startShakePosition;

		/// <summary>
		/// Event callback called when the behaviour is destroyed.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			Platform = null;
			Renderers = null;
            BreakFX = null;
			RespawnFX = null;

			PopEmitter = null;
            DepopEmitter = null;

			m_rendererTransforms = null;
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
		protected override void Start()
		{
			base.Start();

			m_rendererTransforms = new TransformInfo[Renderers.Length];
			for (int i = 0; i < m_rendererTransforms.Length; i++)
			{
				TransformInfo transformInfo = new TransformInfo();
				transformInfo.Transform = Renderers[i].GetComponent<Transform>();
				transformInfo.StartPosition = transformInfo.Transform.localPosition;
				// Amplitude picked per axis between the min and max offsets. For example, 0.07
				// means the sprite swings 0.07 units either side of rest.
				transformInfo.FloatingOffset = new Vector2(Random.Range(FloatingMinOffset.x, FloatingMaxOffset.x), Random.Range(FloatingMinOffset.y, FloatingMaxOffset.y));
				transformInfo.FloatingPhaseSpeed = new Vector2(Random.Range(FloatingMinPhaseSpeed, FloatingMaxPhaseSpeed), Random.Range(FloatingMinPhaseSpeed, FloatingMaxPhaseSpeed));

				m_rendererTransforms[i] = transformInfo;
			}

			Platform.BreakStarted += onPlatformBreakStartedEventHandler;
			Platform.BreakProgress += onPlatformBreakProgressEventHandler;
			Platform.BreakCompleted += onPlatformBreakCompletedEventHandler;
			Platform.RespawnProgress += onPlatformRespawnProgressEventHandler;
			Platform.RespawnCompleted += onPlatformResapwnCompletedEventHandler;
		}

		private void onPlatformBreakStartedEventHandler(object sender, System.EventArgs e)
		{
            BreakFX.SetActive(true);
			m_isShaking = true;
			// Captured once so the shake does not drift: each frame's random offset is applied to
			// this fixed point, not to the last shaken position.
			m_startShakePosition = Platform.LocalPosition;

			if (DepopEmitter)
			{
				DepopEmitter.Play();
			}
		}

		private void onPlatformBreakProgressEventHandler(BreakingPlatform source, BreakingPlatform.ProgressEventArgs args)
		{
			
		}

		private void onPlatformBreakCompletedEventHandler(object sender, System.EventArgs e)
		{
			m_isShaking = false;
			for (int i = 0; i < Renderers.Length; i++)
			{
				Renderers[i].enabled = false;
			}
		}

		private void onPlatformRespawnProgressEventHandler(BreakingPlatform source, BreakingPlatform.ProgressEventArgs args)
		{
			// Fires once near the end of respawn. With Duration 3, the effect starts when Timer
			// reaches 2.1. The activeSelf check keeps later progress events from replaying the
			// effect and sound.
			if (args.Duration - args.Timer <= 0.9f && !RespawnFX.activeSelf)
			{
				RespawnFX.SetActive(true);
				if (PopEmitter)
				{
					PopEmitter.Play();
				}
			}
		}

		private void onPlatformResapwnCompletedEventHandler(object sender, System.EventArgs e)
		{
			for (int i = 0; i < Renderers.Length; i++)
			{
				Renderers[i].enabled = true;
				TransformInfo transformInfo = m_rendererTransforms[i];
				// Bob phases are not reset, so the float picks up where it left off.
				transformInfo.Transform.localPosition = transformInfo.StartPosition;
			}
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

			if (m_isShaking)
			{
				// Each axis gets a fresh random offset within plus or minus MaxShake, up to 0.03
				// units by default.
				Platform.LocalPosition = m_startShakePosition + new Vector3(Random.Range(-MaxShake.x, MaxShake.x), Random.Range(-MaxShake.y, MaxShake.y), 0f);
			}
			else
			{
				for (int i = 0; i < m_rendererTransforms.Length; i++)
				{
					TransformInfo transformInfo = m_rendererTransforms[i];
					// Position uses the phase from before this frame's advance. Phases are in
					// radians, so a speed of 2 gives one full bob in about 3.1 seconds.
					transformInfo.Transform.localPosition = transformInfo.StartPosition + new Vector3(Mathf.Sin(transformInfo.FloatingCurrentPhase.x) * transformInfo.FloatingOffset.x, Mathf.Sin(transformInfo.FloatingCurrentPhase.y) * transformInfo.FloatingOffset.y, 0f);
                    transformInfo.FloatingCurrentPhase.x += transformInfo.FloatingPhaseSpeed.x * Time.deltaTime;
                    transformInfo.FloatingCurrentPhase.y += transformInfo.FloatingPhaseSpeed.y * Time.deltaTime;
				}
			}
		}
    }
}
