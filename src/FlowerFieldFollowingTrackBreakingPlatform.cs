/*
 * Adds feedback to a track-following breaking platform by listening to its base-class events. When
 * breaking starts, an effect turns on and PositionOffset jitters randomly each frame. Break
 * progress fades the sprite out over the last tenth. On completion the sprite hides, the depop
 * sound plays and a detached effect appears at the platform. During respawn an effect is shown
 * once 0.9 s or less remain. When respawn completes, the sprite returns at full alpha with the pop
 * sound.
 */
using System;
using UnityEngine;

namespace Pankapu
{
    public class FlowerFieldFollowingTrackBreakingPlatform : FollowingTrackBreakingPlatform
    {
        public GameObject BreakFX;
        public Transform BreakCompleteFX;
        public GameObject RespawnFX;
        [Header("Sounds")]
        public FMODUnity.StudioEventEmitter PopEmitter;
        public FMODUnity.StudioEventEmitter DepopEmitter;

        public Vector2 MaxShake = new Vector2(0.03f, 0.03f);
        private bool m_isShaking;
        Vector3 m_breakCompleteOffset;

        protected override void Awake()
        {
            base.Awake();
            // The completion effect is unparented so it stays where the break happened. Its local
            // offset is kept and reapplied at the platform's position on each break.
            m_breakCompleteOffset = BreakCompleteFX.localPosition;
            BreakCompleteFX.SetParent(null);
            BreakStarted += onBreakStartedEventHandler;
            BreakProgress += onBreakProgressEventHandler;
            BreakCompleted += onBreakCompletedEventHandler;
            RespawnProgress += onRespawnProgressEventHandler;
            RespawnCompleted += onRespawnCompletedEventHandler;
        }

        public override void Run()
        {
            base.Run();

            if (m_isShaking)
            {
                // Each frame a fresh offset within ±MaxShake replaces the previous one, so the
                // jitter never drifts. It stops changing once the break completes.
                PositionOffset = new Vector3(UnityEngine.Random.Range(-MaxShake.x, MaxShake.x), UnityEngine.Random.Range(-MaxShake.y, MaxShake.y), 0f);
            }
        }

        private void onBreakStartedEventHandler(object sender, EventArgs e)
        {
            BreakFX.SetActive(true);
            m_isShaking = true;
        }

        private void onBreakProgressEventHandler(FollowingTrackBreakingPlatform source, FollowingTrackBreakingPlatform.ProgressEventArgs args)
        {
            float p = args.Normalized;
            // Alpha stays at 1 up to 90% progress and then falls linearly to 0: at p = 0.95, (0.95
            // - 0.9) / 0.1 = 0.5 remains.
            Renderer.color = new Color(Renderer.color.r, Renderer.color.g, Renderer.color.b, 1f - (p > 0.9f ? (p - 0.9f) / 0.100000024f : 0f));
        }

        private void onBreakCompletedEventHandler(object sender, EventArgs e)
        {
            DepopEmitter.Play();
            m_isShaking = false;
            Renderer.enabled = false;
            BreakCompleteFX.position = Position + m_breakCompleteOffset;
            BreakCompleteFX.gameObject.SetActive(true);
        }

        private void onRespawnCompletedEventHandler(object sender, EventArgs e)
        {
            PopEmitter.Play();
            Renderer.enabled = true;
            Renderer.color = new Color(Renderer.color.r, Renderer.color.g, Renderer.color.b, 1f);
        }

        private void onRespawnProgressEventHandler(FollowingTrackBreakingPlatform source, FollowingTrackBreakingPlatform.ProgressEventArgs args)
        {
            // Duration minus Timer is the time left, so a 3 s respawn shows the effect from 2.1 s
            // onward.
            if (args.Duration - args.Timer <= 0.9f)
            {
                RespawnFX.SetActive(true);
            }
        }
    }
}
