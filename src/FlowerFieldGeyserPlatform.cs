/*
 * Adds presentation to a GeyserPlatform. When the geyser turns on, it shows the body particle
 * effect and plays the pop sound. If the platform is on screen, it also plays a one-shot bump
 * animation that hides itself when it completes. When the geyser turns off, the body effect stops
 * and the depop sound plays. As the platform moves, the detached shadow shrinks with height above
 * the disabled position.
 */
using Spine.Unity;
using System;
using UnityEngine;

namespace Pankapu
{
    public class FlowerFieldGeyserPlatform : MonoBehaviour
    {
        public GeyserPlatform Platform;
        public Renderer PlatformRenderer;
        public Transform ShadowTransform;
        public SkeletonAnimation BumpFX;
        public ParticleSystemController BodyFX;
        [Header("Sounds")]
        public FMODUnity.StudioEventEmitter PopEmitter;
        public FMODUnity.StudioEventEmitter DepopEmitter;

        private Vector3 m_shadowInitialScale;
        public float ScaleFactorByUnit = 0.1f;

        private void Awake()
        {
            m_shadowInitialScale = ShadowTransform.localScale;
            // The shadow and bump effect are unparented while keeping their world positions, so
            // they stay at the base while the platform rises.
            ShadowTransform.SetParent(null, true);
            BumpFX.transform.SetParent(null, true);

            Platform.MovementProgress += onPlatformMovementProgressEventHandler;
            Platform.GeyserEnabledChanged += onPlatformGeyseyEnabledChangedEventHandler;
        }

        private void onPlatformGeyseyEnabledChangedEventHandler(object sender, EventArgs e)
        {
            if (Platform.GeyserEnabled)
            {
                BodyFX.gameObject.SetActive(true);
                if (PlatformRenderer.isVisible)
                {
                    BumpFX.gameObject.SetActive(true);
                    BumpFX.state.Complete += onAnimationCompleteEventHandler;
                }
                PopEmitter.Play();
            }
            else
            {
                BodyFX.Stop();
                DepopEmitter.Play();
            }
        }

        private void onAnimationCompleteEventHandler(Spine.TrackEntry trackEntry)
        {
            BumpFX.state.Complete -= onAnimationCompleteEventHandler;
            BumpFX.gameObject.SetActive(false);
        }

        private void onPlatformMovementProgressEventHandler(object sender, EventArgs e)
        {
            // Scale drops by ScaleFactorByUnit for each unit of height and clamps at 0. With 0.1,
            // being 4 units up gives 0.6 of the initial scale, and 10 or more units gives 0.
            float newScale = Mathf.Max(0f, 1f - (Platform.Position.y - Platform.DisabledPosition.y) * ScaleFactorByUnit);
            ShadowTransform.localScale = newScale * m_shadowInitialScale;
        }
    }
}
