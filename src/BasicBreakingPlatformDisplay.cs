/*
 * Drives a breaking platform's visuals and sounds from the BreakingPlatform events subscribed in
 * Start. A break turns on the break effect, plays the depop sound and jitters the platform, then
 * fades the sprite and hides it. Near the end of respawn the respawn effect and pop sound fire,
 * and completion restores the rest position at full opacity. Each physics pre-run step applies
 * either the jitter or, while the sprite is shown and on screen, a two-axis sine float.
 */
using UnityEngine;

namespace Pankapu
{
    public class BasicBreakingPlatformDisplay : GameElement
    {
        public BreakingPlatform Platform;
        public SpriteRenderer Renderer;

        public GameObject BreakFX;
        public GameObject RespawnFX;

        [Header("Sounds")]
        public FMODUnity.StudioEventEmitter PopEmitter;
        public FMODUnity.StudioEventEmitter DepopEmitter;

        // Recoil variables
        Vector3 m_startPosition;
        bool m_isShaking;
        Vector3 m_startShakePosition;
        public Vector2 MaxShake = new Vector2(0.03f, 0.03f);

        // Item variables
        public Vector2 FloatingMinOffset = new Vector2(0.05f, 0.05f);
        public Vector2 FloatingMaxOffset = new Vector2(0.10f, 0.10f);
        public float FloatingMinPhaseSpeed = 1f;
        public float FloatingMaxPhaseSpeed = 2f;
        /// <summary>
        /// The float amplitude and phase speed are drawn once per instance in Start from the
        /// Min/Max ranges, so neighbouring platforms drift out of step.
        /// </summary>
        protected Vector2 m_floatingOffset;
        protected Vector2 m_floatingPhaseSpeed;
        protected Vector2 m_floatingCurrentPhase = Vector2.zero;

        protected override void Start()
        {
            base.Start();

            Platform.BreakStarted += onPlatformBreakStartedEventHandler;
            Platform.BreakProgress += onPlatformBreakProgressEventHandler;
            Platform.BreakCompleted += onPlatformBreakCompletedEventHandler;

            Platform.RespawnProgress += onPlatformRespawnProgressEventHandler;
            Platform.RespawnCompleted += onPlatformResapwnCompletedEventHandler;

            // This rest position is used for floating and restored on respawn, so Platform must
            // already be placed when Start runs.
            m_startPosition = Platform.LocalPosition;
            m_floatingOffset = new Vector2(Random.Range(FloatingMinOffset.x, FloatingMaxOffset.x), Random.Range(FloatingMinOffset.y, FloatingMaxOffset.y));
            m_floatingPhaseSpeed = new Vector2(Random.Range(FloatingMinPhaseSpeed, FloatingMaxPhaseSpeed), Random.Range(FloatingMinPhaseSpeed, FloatingMaxPhaseSpeed));
        }

        void onPlatformBreakStartedEventHandler(object sender, System.EventArgs e)
        {
            BreakFX.SetActive(true);

            // Start recoil
            m_isShaking = true;
            // The jitter centres on wherever the float had moved the platform when the break
            // began, not on the rest position.
            m_startShakePosition = Platform.LocalPosition;

            // Play sound
            if (DepopEmitter)
            {
                DepopEmitter.Play();
            }
        }

        void onPlatformBreakProgressEventHandler(BreakingPlatform source, BreakingPlatform.ProgressEventArgs args)
        {
            float t = args.Normalized;
            // Alpha stays 1 until 90% of the break, then falls linearly to 0; for example t = 0.95
            // gives 1 - 0.05 / 0.1 = 0.5.
            Renderer.color = new Color(Renderer.color.r, Renderer.color.g, Renderer.color.b, 1f - (t > 0.90f ? (t - 0.90f) / (1f - 0.90f) : 0f));
        }

        void onPlatformBreakCompletedEventHandler(object sender, System.EventArgs e)
        {
            // Stop recoil
            m_isShaking = false;

            Renderer.enabled = false;
        }

        void onPlatformRespawnProgressEventHandler(BreakingPlatform source, BreakingPlatform.ProgressEventArgs args)
        {
            // This fires once the remaining respawn time is at most 0.9, and the activeSelf check
            // stops the effect and pop sound from repeating on later ticks.
            if (args.Duration - args.Timer <= 0.9f && !RespawnFX.activeSelf)
            {
                RespawnFX.SetActive(true);

                // Play sound
                if (PopEmitter)
                {
                    PopEmitter.Play();
                }
            }
        }

        void onPlatformResapwnCompletedEventHandler(object sender, System.EventArgs e)
        {
            // Clears any offset left by the jitter so the next float cycle starts from the rest
            // position.
            Platform.LocalPosition = m_startPosition;

            Renderer.enabled = true;
            Renderer.color = new Color(Renderer.color.r, Renderer.color.g, Renderer.color.b, 1f);
        }

        // ##### GameElement #####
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

            // Recoil
            if (m_isShaking)
            {
                // Each step draws a fresh offset within ±MaxShake instead of adding to the last
                // one, so the platform never strays further than MaxShake.
                Platform.LocalPosition = m_startShakePosition + new Vector3(Random.Range(-MaxShake.x, MaxShake.x), Random.Range(-MaxShake.y, MaxShake.y), 0f);
            }
            else if (Renderer.enabled && Renderer.isVisible)
            {
                // Item animation
                Platform.LocalPosition = m_startPosition + new Vector3(Mathf.Sin(m_floatingCurrentPhase.x) * m_floatingOffset.x, Mathf.Sin(m_floatingCurrentPhase.y) * m_floatingOffset.y, 0f);
                // The phase advances only in this branch, so a hidden or off-screen platform
                // resumes its float where it stopped.
                m_floatingCurrentPhase.x += m_floatingPhaseSpeed.x * Time.deltaTime;
                m_floatingCurrentPhase.y += m_floatingPhaseSpeed.y * Time.deltaTime;
            }
        }
    }
}
