/*
 * Drives the look of a separate BreakingPlatform through its events, moving the platform's local
 * position rather than this object. It bobs the platform on sine waves, shakes it while breaking,
 * fades the sprite over the last 10% of the break and hides it at the end. It shows respawn
 * effects 0.9 s before the platform returns and restores it afterwards. The handlers are attached
 * in Start and detached in OnDestroy.
 */
using DG.Tweening;
using UnityEngine;

namespace Pankapu
{
    public class MudjinsPondBreakingPlatform : GameElement
    {
        /// <summary>
        /// Owns the break and respawn timing; this component only reacts to its events.
        /// </summary>
        public BreakingPlatform Platform;
        public SpriteRenderer Renderer;
        public GameObject BreakFX;
        public GameObject RespawnFX;

        public Vector2 FloatingMinOffset = new Vector2(0.05f, 0.05f);
        public Vector2 FloatingMaxOffset = new Vector2(0.1f, 0.1f);

        public float FloatingMinPhaseSpeed = 1f;
        public float FloatingMaxPhaseSpeed = 2f;

        public Vector2 MaxShake = new Vector2(0.03f, 0.03f);

        /// <summary>
        /// The platform's local position at Start; the centre of the bobbing and the point respawn
        /// returns to.
        /// </summary>
        private Vector3 m_startPosition;
        protected Vector2 m_floatingOffset;
        protected Vector2 m_floatingPhaseSpeed;
        protected Vector2 m_floatingCurrentPhase = Vector2.zero;

        private bool m_isShaking;
        private Vector3 m_startShakePosition;


        #region GameElement Overrides
        protected override void Start()
        {
            base.Start();
            // Each handler added here is removed in OnDestroy; add any new subscription to both
            // places.
            Platform.BreakStarted += onPlatformBreakStartedEventHandler;
            Platform.BreakProgress += onPlatformBreakProgressEventHandler;
            Platform.BreakCompleted += onPlatformBreakCompletedEventHandler;
            Platform.RespawnProgress += onPlatformRespawnProgressEventHandler;
            Platform.RespawnCompleted += onPlatformResapwnCompletedEventHandler;
            m_startPosition = Platform.LocalPosition;
            m_floatingOffset = new Vector2(UnityEngine.Random.Range(FloatingMinOffset.x, FloatingMaxOffset.x), UnityEngine.Random.Range(FloatingMinOffset.y, FloatingMaxOffset.y));
            m_floatingPhaseSpeed = new Vector2(UnityEngine.Random.Range(FloatingMinPhaseSpeed, FloatingMaxPhaseSpeed), UnityEngine.Random.Range(FloatingMinPhaseSpeed, FloatingMaxPhaseSpeed));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Unity's bool check; the platform may be destroyed before this component.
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
        }

        #endregion

        #region BreakingPlatform Event Handler
        private void onPlatformBreakStartedEventHandler(object sender, System.EventArgs e)
        {
            BreakFX.SetActive(true);
            m_isShaking = true;
            // Captured from Platform, so the shake centre is the platform's current local
            // position.
            m_startShakePosition = Platform.LocalPosition;
        }

        private void onPlatformBreakProgressEventHandler(BreakingPlatform source, BreakingPlatform.ProgressEventArgs args)
        {
            float progressRatio = args.Normalized;
            // Alpha stays 1 up to 0.9 of the break and then falls linearly: 0.95 gives 0.5, and
            // 1.0 gives 0.
            Renderer.color = new Color(Renderer.color.r, Renderer.color.g, Renderer.color.b, 1f - (progressRatio > 0.9f ? (progressRatio - 0.9f) / (1f - 0.9f) : 0));
        }

        private void onPlatformBreakCompletedEventHandler(object sender, System.EventArgs e)
        {
            m_isShaking = false;
            Renderer.enabled = false;
        }

        private void onPlatformRespawnProgressEventHandler(BreakingPlatform source, BreakingPlatform.ProgressEventArgs args)
        {
            // Duration minus Timer is the time left; the activeSelf check activates the effect
            // once.
            if (args.Duration - args.Timer <= 0.9f && !RespawnFX.activeSelf)
            {
                RespawnFX.SetActive(true);
            }
        }

        private void onPlatformResapwnCompletedEventHandler(object sender, System.EventArgs e)
        {
            // The bobbing phase is kept, so the next PhysicPreRun resumes bobbing from its current
            // phase.
            Platform.LocalPosition = m_startPosition;
            Renderer.enabled = true;
            Renderer.color = new Color(Renderer.color.r, Renderer.color.g, Renderer.color.b, 1f);
        }

        #endregion

        /// <summary>
        /// Returning true opts this element into PhysicPreRun calls.
        /// </summary>
        public override bool HasPhysicPreRun { get { return true; } }

        public override void PhysicPreRun()
        {
            base.PhysicPreRun();
            // No visibility check here, so shaking and bobbing run even off screen.
            if (m_isShaking)
            {
                //Update shake position
                Platform.LocalPosition = m_startShakePosition + new Vector3(Random.Range(-MaxShake.x, MaxShake.x), Random.Range(-MaxShake.y, MaxShake.y), 0);
            }
            else if (Renderer.enabled)
            {
                // Each axis bobs separately around the start position; the phase advances only
                // while the sprite is shown and not shaking.
                Platform.LocalPosition = m_startPosition
                           + new Vector3(Mathf.Sin(m_floatingCurrentPhase.x) * m_floatingOffset.x,
                                         Mathf.Sin(m_floatingCurrentPhase.y) * m_floatingOffset.y,
                                         0
                                        );
                m_floatingCurrentPhase.x += m_floatingPhaseSpeed.x * Time.deltaTime;
                m_floatingCurrentPhase.y += m_floatingPhaseSpeed.y * Time.deltaTime;
            }
        }

    }
}
