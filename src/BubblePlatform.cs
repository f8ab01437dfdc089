/*
 * A floating bubble platform on a track. While alive it loops a static Spine animation started at
 * a random time and mirrored at random, so neighbouring bubbles look different. When destroyed it
 * plays a pop, drops its collider and grounded elements, and deactivates itself once the pop
 * animation completes.
 */
using DG.Tweening;
using Spine.Unity;
using System;
using UnityEngine;

namespace Pankapu
{
    public class BubblePlatform : FollowingTrackPlatform
    {
        public SkeletonAnimation Body;
        public Collider2D Collider;

        public FMODUnity.StudioEventEmitter SpawnEmitter;
        public FMODUnity.StudioEventEmitter DestroyEmitter;

        /// <summary>
        /// Set when the pop starts; lets the Complete handler tell the pop apart from loops of the
        /// static animation.
        /// </summary>
        private bool m_destroy;

        /// <summary>
        /// Horizontal scale choices; picking one at random mirrors the sprite or leaves it as is.
        /// </summary>
        private static float[] scale = new float[] { -1f, 1f };

        private const string ANIMATION_NAME_STATIC = "Ok_static";
        private const string ANIMATION_NAME_POP = "Ok_pop";
        protected override void Start()
        {
            base.Start();
            randomTime();
            Body.state.Complete += onAnimationEndCompleteHandler;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (Body && Body.state != null)
            {
                Body.state.Complete -= onAnimationEndCompleteHandler;
            }
            Body = null;
            Collider = null;
            SpawnEmitter = null;
            DestroyEmitter = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Collider.enabled = true;
            // Skipped while the Spine state is still null. Start then randomises the track time on
            // its own.
            if (Body.state != null)
            {
                Body.state.SetAnimation(0, ANIMATION_NAME_STATIC, true);
                randomTime();
            }
            SpawnEmitter.Play();
            // Random.Range with int arguments excludes the upper bound, so this picks index 0 or
            // 1.
            CachedTransform.localScale = new Vector3(scale[UnityEngine.Random.Range(0, scale.Length)], 1, 1);
        }
        private void randomTime()
        {
            var trackEntry = Body.state.GetCurrent(0);
            trackEntry.TrackTime = UnityEngine.Random.Range(0f, trackEntry.Animation.Duration);
        }

        protected override void destroyImpl()
        {
            DestroyEmitter.Play();
            // The collider goes off at once so nothing lands on the bubble during the pop
            // animation.
            Collider.enabled = false;
            ClearGroundedElements();
            Body.state.SetAnimation(0, ANIMATION_NAME_POP, false);
            m_destroy = true;
        }

        /// <summary>
        /// Complete fires at the end of every animation cycle, including each loop of the static
        /// one, so it only acts after destroyImpl has set the flag.
        /// </summary>
        private void onAnimationEndCompleteHandler(Spine.TrackEntry trackEntry)
        {
                if (m_destroy)
                {
                    gameObject.SetActive(false);
                    m_destroy = false;
                }
           
        }
    }
}
