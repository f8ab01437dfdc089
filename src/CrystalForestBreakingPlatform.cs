/*
 * Drives the look and motion of a stationary breaking platform. Start subscribes to its break and
 * respawn events and picks a random float amplitude and phase speed per axis. PhysicPreRun either
 * shakes the platform around where it stood when the break began, or, while the sprite is visible,
 * bobs it on sine waves around its start position. Break progress fades the sprite over the last
 * tenth, completion hides it, respawn plays an effect and sound near the end, and respawn
 * completion restores position, visibility and full alpha.
 */
using UnityEngine;

namespace Pankapu
{
	public class CrystalForestBreakingPlatform : GameElement
	{
		public BreakingPlatform Platform;
		public SpriteRenderer Renderer;
		public GameObject BreakFX;
		public GameObject RespawnFX;

		public Vector2 FloatingMinOffset = new Vector2(0.05f, 0.05f);
		public Vector2 FloatingMaxOffset = new Vector2(0.1f, 0.1f);
		public float FloatingMinPhaseSpeed = 1f;
		public float FloatingMaxPhaseSpeed = 2f;
		public Vector2 MaxShake = new Vector2(0.03f, 0.03f);

		[Header("Sounds")]
		public FMODUnity.StudioEventEmitter PopEmitter;
		public FMODUnity.StudioEventEmitter DepopEmitter;

		private Vector3 m_startPosition;
		/// <summary>
		/// Current sine phase per axis; it grows without wrapping, and Sin handles any value.
		/// </summary>
		protected Vector2 m_floatingCurrentPhase = Vector2.zero;
		protected Vector2 m_floatingOffset;
		protected Vector2 m_floatingPhaseSpeed;
		private bool m_isShaking;
		private Vector3 m_startShakePosition;

        #region Unity methods.

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (Platform)
            {
                Platform.BreakStarted -= onPlatformBreakStartedEventHandler;
                Platform.BreakProgress -= onPlatformBreakProgressEventHandler;
                Platform.BreakCompleted -= onPlatformBreakCompletedEventHandler;

                Platform.RespawnProgress -= onPlatformRespawnProgressEventHandler;
                Platform.RespawnCompleted -= onPlatformResapwnCompletedEventHandler;
            }
            Platform = null;
            Renderer = null;
            BreakFX = null;
            RespawnFX = null;
            PopEmitter = null;
            DepopEmitter = null;
        }

        protected override void Start()
        {
            base.Start();

            Platform.BreakStarted += onPlatformBreakStartedEventHandler;
            Platform.BreakProgress += onPlatformBreakProgressEventHandler;
            Platform.BreakCompleted += onPlatformBreakCompletedEventHandler;

            Platform.RespawnProgress += onPlatformRespawnProgressEventHandler;
            Platform.RespawnCompleted += onPlatformResapwnCompletedEventHandler;

            // Captured once in Start; both the floating motion and the reset at respawn are
            // relative to this position.
            m_startPosition = Platform.LocalPosition;
            // Each axis gets its own amplitude and speed, so neighbouring platforms do not bob in
            // step.
            m_floatingOffset = new Vector2(
                Random.Range(FloatingMinOffset.x, FloatingMaxOffset.x),
                Random.Range(FloatingMinOffset.y, FloatingMaxOffset.y));
            m_floatingPhaseSpeed = new Vector2(
                Random.Range(FloatingMinPhaseSpeed, FloatingMaxPhaseSpeed),
                Random.Range(FloatingMinPhaseSpeed, FloatingMaxPhaseSpeed));
        }

        #endregion

        private void onPlatformBreakStartedEventHandler(object sender, System.EventArgs e)
        {
            BreakFX.SetActive(true);
            m_isShaking = true;
            // The shake centres on the bobbed position at break time rather than on the start
            // position, so the platform does not jump when shaking begins.
            m_startShakePosition = Platform.LocalPosition;

            DepopEmitter.Play();
        }

        private void onPlatformBreakProgressEventHandler(BreakingPlatform source, BreakingPlatform.ProgressEventArgs args)
        {
            var value = args.Normalized;
            // Alpha stays 1 up to 90 percent of the break, then falls linearly to 0. Example:
            // Normalized 0.95 gives (0.95 - 0.9) / 0.1 = 0.5, so alpha 0.5; at 1.0 alpha is 0.
            float alpha = 1f - (value > 0.9f ? (value - 0.9f) / 0.1f : 0f);
            Renderer.color = new Color(Renderer.color.r, Renderer.color.g, Renderer.color.b, alpha);
        }

        private void onPlatformBreakCompletedEventHandler(object sender, System.EventArgs e)
        {
            m_isShaking = false;
            Renderer.enabled = false;
        }

        private void onPlatformRespawnProgressEventHandler(BreakingPlatform source, BreakingPlatform.ProgressEventArgs args)
        {
            // Runs on every progress event in the last 0.9 seconds of the respawn; the activeSelf
            // check keeps the effect and sound from restarting on each one.
            if (args.Duration - args.Timer <= 0.9f && !RespawnFX.activeSelf)
            {
                RespawnFX.SetActive(true);
                PopEmitter.Play();
            }
        }

        private void onPlatformResapwnCompletedEventHandler(object sender, System.EventArgs e)
        {
            // The position is reset because the shake left the platform at a random offset.
            Platform.LocalPosition = m_startPosition;
            Renderer.enabled = true;
            Renderer.color = new Color(Renderer.color.r, Renderer.color.g, Renderer.color.b, 1f);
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

            // While broken and hidden, neither branch runs, so the platform stays where the shake
            // left it and the float phase is paused.
            if (m_isShaking)
			{
                Platform.LocalPosition = m_startShakePosition + new Vector3(
                    Random.Range(-MaxShake.x, MaxShake.x), 
                    Random.Range(-MaxShake.y, MaxShake.y),
                    0f);
            }
            else if (Renderer.enabled)
            {
                Platform.LocalPosition = m_startPosition + new Vector3(
                    Mathf.Sin(m_floatingCurrentPhase.x) * m_floatingOffset.x, 
                    Mathf.Sin(m_floatingCurrentPhase.y) * m_floatingOffset.y, 
                    0f);

                // The phase advances after the position is set, so the first visible frame uses
                // phase 0 and places the platform exactly at its start position.
                m_floatingCurrentPhase.x += m_floatingPhaseSpeed.x * Time.deltaTime;
                m_floatingCurrentPhase.y += m_floatingPhaseSpeed.y * Time.deltaTime;
            }
        }
    }
}
