/*
 * Visual behaviour of a breaking platform. At rest it bobs on independent sine waves around its
 * start position. When a break starts it shakes randomly around where it was, fades out over the
 * last 10% of the break and hides at the end. It shows a respawn effect and sound 0.9 s before
 * reappearing, then snaps back to its start position, fully opaque.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using DG.Tweening;

namespace Pankapu
{
    public class LushForest_BreakingPlatform : BreakingPlatform
    {
        public SpriteRenderer Renderer;
        public GameObject BreakFX;
        public GameObject RespawnFX;

        [Header("Sounds")]
        public FMODUnity.StudioEventEmitter PopEmitter;
        public FMODUnity.StudioEventEmitter DepopEmitter;

        /// <summary>
        /// Per-axis range for the bobbing amplitude, rolled once in Start.
        /// </summary>
        public Vector2 FloatingMinOffset = new Vector2(0.05f, 0.05f);
        public Vector2 FloatingMaxOffset = new Vector2(0.1f, 0.1f);

        /// <summary>
        /// Range for the phase speed in radians per second, since the phase feeds Mathf.Sin.
        /// </summary>
        public float FloatingMinPhaseSpeed = 1f;
        public float FloatingMaxPhaseSpeed = 2f;

        /// <summary>
        /// Largest random displacement on each axis while shaking.
        /// </summary>
        public Vector2 MaxShake = new Vector2(0.03f, 0.03f);
        #region Fields

        /// <summary>
        /// Captured in Start; the centre of the bobbing and the point respawn returns to.
        /// </summary>
        private Vector3 m_startPosition;
        protected Vector2 m_floatingOffset;
        protected Vector2 m_floatingPhaseSpeed;
        protected Vector2 m_floatingCurrentPhase = Vector2.zero;

        private bool m_isShaking;
        /// <summary>
        /// The position at break start, including any bobbing offset at that moment; shaking is
        /// centred here.
        /// </summary>
        private Vector3 m_startShakePosition;

        #endregion

        #region GameElement Overrides
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Renderer = null;
            BreakFX = null;
            RespawnFX = null;
            PopEmitter = null;
            DepopEmitter = null;
        }
        protected override void Start()
        {
            base.Start();
            m_startPosition = Position;
            m_floatingOffset = new Vector2(Random.Range(FloatingMinOffset.x, FloatingMaxOffset.x), Random.Range(FloatingMinOffset.y, FloatingMaxOffset.y));
            m_floatingPhaseSpeed = new Vector2(Random.Range(FloatingMinPhaseSpeed, FloatingMaxPhaseSpeed), Random.Range(FloatingMinPhaseSpeed, FloatingMaxPhaseSpeed));

        }
        /// <summary>
        /// Returning true opts this element into PhysicPreRun calls.
        /// </summary>
        public override bool HasPhysicPreRun { get { return true; } }
        public override void PhysicPreRun()
        {
            base.PhysicPreRun();
            // Both branches need the renderer to be visible. Off screen the platform neither
            // shakes nor bobs, and the bobbing phase stops advancing.
            if (m_isShaking && Renderer.isVisible)
            {
                //Update shake position
                Position = m_startShakePosition + new Vector3(Random.Range(-MaxShake.x, MaxShake.x), Random.Range(-MaxShake.y, MaxShake.y), 0);
            }
            else if (Renderer.enabled && Renderer.isVisible)
            {
                // Each axis bobs separately: offset 0.08 at phase π/2 gives +0.08, and at phase π
                // it is back to 0.
                Position = m_startPosition
                           + new Vector3(Mathf.Sin(m_floatingCurrentPhase.x) * m_floatingOffset.x,
                                         Mathf.Sin(m_floatingCurrentPhase.y) * m_floatingOffset.y,
                                         0
                                        );
                m_floatingCurrentPhase.x += m_floatingPhaseSpeed.x * Time.deltaTime;
                m_floatingCurrentPhase.y += m_floatingPhaseSpeed.y * Time.deltaTime;
            }
        }
        #endregion

        #region BreakingPlatformOverrides
        protected override void breakStart()
        {
            BreakFX.SetActive(true);
            m_isShaking = true;
            m_startShakePosition = Position;
            DepopEmitter.Play();

        }
        protected override void breakProgress(float time, float duration)
        {
            float progressRatio = time / duration;
            // Alpha stays 1 until 90% of the break, then falls linearly: ratio 0.95 gives 1 -
            // 0.05/0.1 = 0.5, and ratio 1.0 gives 0.
            Renderer.color = new Color(Renderer.color.r, Renderer.color.g, Renderer.color.b, 1f - (progressRatio > 0.9f ? (progressRatio - 0.9f) / (1f - 0.9f) : 0));
            
        }
        protected override void breakComplete()
        {
            m_isShaking = false;
            Renderer.enabled = false;
        }
        protected override void respawnTimerProgress(float time, float duration)
        {
            // Triggers when 0.9 s or less remain. The activeSelf check keeps the sound from
            // replaying every frame afterwards.
            if (duration - time <= 0.9f && !RespawnFX.activeSelf)
            {
                RespawnFX.SetActive(true);
                PopEmitter.Play();
            }
        }
        protected override void respawn()
        {
            // The bobbing phase is kept, so the next PhysicPreRun moves the platform off the start
            // point by its current phase.
            Position = m_startPosition;
            Renderer.enabled = true;
            Renderer.color = new Color(Renderer.color.r, Renderer.color.g, Renderer.color.b, 1f);
        }
        #endregion
    }
}
