/*
 * Drives the visuals of a platform that a PlatformActivator switches on and off in a sequence. The
 * activator's warning events start the POP or DEPOP Spine clip and its sound, and they start a
 * timer that tracks how far that clip has played. Each LateRun advances those timers and shows the
 * body only while its activation zone, in world space, overlaps the main camera's view. When the
 * body comes back into view it resumes any transition still running at the tracked time. Otherwise
 * it shows the static ON or OFF loop that matches the activator's state.
 */
using Pankapu.Helper;
using Spine.Unity;
using UnityEngine;

namespace Pankapu
{
    public class FlowerFieldActivablePlatform : GameElement
    {
        public PlatformActivator Activator;
        public ActivablePlatform Platform;
        public SkeletonAnimation Body;
        [Header("Sounds")]
        public FMODUnity.StudioEventEmitter PopEmitter;
        public FMODUnity.StudioEventEmitter DepopEmitter;

        /// <summary>
        /// Local-space zone tested against the camera. Only its world-space version is compared,
        /// and that version is recomputed when the transform's x or y changes.
        /// </summary>
        public Rect ActivationZone = new Rect(0f, 0f, 10f, 10f);
        public const string POP_ANIMATION = "POP";
        public const string DEPOP_ANIMATION = "DEPOP";
        public const string STATIC_ON_ANIMATION = "ON";
        public const string STATIC_OFF_ANIMATION = "OFF";

        private bool m_enabledTimerActivated;
        private float m_enabledTimer;
        private bool m_disabledTimerActivated;
        private float m_disabledTimer;
        private float m_disableAnimationDuration;
        private float m_enableAnimationDuration;
        private Vector3 m_previousPosition;
        private bool m_hasWorldRect;
        private Rect m_worldRect;
        private GameObject m_bodyGo;
        private bool m_bodyIsVisible;
        /// <summary>
        /// Shared by every instance: the first instance to run LateRun in a frame computes the
        /// camera rectangle, and the rest reuse it, keyed on Time.frameCount.
        /// </summary>
        private static int s_cameraRectCacheFrame = -1;
        private static Rect s_mainCameraRectCached;

        protected override void Awake()
        {
            base.Awake();

            Activator.WarningBeforeEnableStart += onEnabledWarningEventHandler;
            Activator.WarningBeforeDisableStart += onDisabledWarningEventHandler;

            // The clip durations set how long each timer counts a transition as in progress. The
            // FindAnimation results are used without a check, so the skeleton data is expected to
            // hold both clip names.
            m_enableAnimationDuration = Body.Skeleton.Data.FindAnimation(POP_ANIMATION).Duration;
            m_disableAnimationDuration = Body.Skeleton.Data.FindAnimation(DEPOP_ANIMATION).Duration;

            m_bodyGo = Body.gameObject;
            // Mirrors the body's active state so that SetActive is called only when visibility
            // actually flips.
            m_bodyIsVisible = m_bodyGo.activeSelf;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (Activator != null)
            {
                Activator.WarningBeforeEnableStart -= onEnabledWarningEventHandler;
                Activator.WarningBeforeDisableStart -= onDisabledWarningEventHandler;
            }

            Activator = null;
            Platform = null;
            Body = null;
            PopEmitter = null;
            DepopEmitter = null;
            m_bodyGo = null;
        }

        public override bool HasLateRun
        {
            get
            {
                return true;
            }
        }

        public override void LateRun()
        {
            base.LateRun();

            // A timer stays active until it reaches its clip's duration. For example, a 0.5 s POP
            // clip started 0.2 s in turns its timer off after 0.3 s more.
            if (m_enabledTimerActivated)
            {
                m_enabledTimer += Time.deltaTime;
                m_enabledTimerActivated = m_enabledTimer < m_enableAnimationDuration;
            }

            if (m_disabledTimerActivated)
            {
                m_disabledTimer += Time.deltaTime;
                m_disabledTimerActivated = m_disabledTimer < m_disableAnimationDuration;
            }

            // Assumes an orthographic camera: height is twice orthographicSize, width is height
            // times aspect, and the rectangle is centred on the camera's position.
            if (s_cameraRectCacheFrame != Time.frameCount)
            {
                Camera camera = m_gameManagerCached.MainCamera.Camera;
                Transform cameraTransform = m_gameManagerCached.MainCamera.CachedTransform;

                Vector3 cameraPosition = cameraTransform.position;
                float height = camera.orthographicSize * 2f;
                float width = height * camera.aspect;
                s_mainCameraRectCached = new Rect(cameraPosition.x - width * 0.5f, cameraPosition.y - camera.orthographicSize, width, height);

                s_cameraRectCacheFrame = Time.frameCount;
            }

            Vector3 currentPos = m_transform.position;
            // Exact float comparison means any movement at all triggers a recompute, and
            // m_hasWorldRect forces one on the first call.
            if (currentPos.x != m_previousPosition.x || currentPos.y != m_previousPosition.y || !m_hasWorldRect)
            {
                m_hasWorldRect = true;
                m_worldRect = Math.ConvertFromLocalToWorldSpace(m_transform, ActivationZone);
                m_previousPosition = currentPos;
            }

            if (m_worldRect.Overlaps(s_mainCameraRectCached))
            {
                // An animation is reapplied only on the transition into view. While the body stays
                // visible, whatever the warning handlers started keeps playing.
                if (!m_bodyIsVisible)
                {
                    m_bodyIsVisible = true;
                    m_bodyGo.SetActive(true);

                    // While the sequence reports enabled, only a running DEPOP timer is resumed
                    // and otherwise the ON loop shows. The disabled branch mirrors this with POP
                    // and the OFF loop.
                    if (Activator.IsSequenceEnabled)
                    {
                        if (m_disabledTimerActivated)
                        {
                            playDisableAnimation(m_disabledTimer);
                        }
                        else
                        {
                            Body.state.SetAnimation(0, STATIC_ON_ANIMATION, true);
                        }
                    }
                    else
                    {
                        if (m_enabledTimerActivated)
                        {
                            playEnableAnimation(m_enabledTimer);
                        }
                        else
                        {
                            Body.state.SetAnimation(0, STATIC_OFF_ANIMATION, true);
                        }
                    }
                }
            }
            else if (m_bodyIsVisible)
            {
                // Leaving the view deactivates the body, but the timers keep advancing, so a
                // transition can be picked up where it would have been.
                m_bodyIsVisible = false;
                m_bodyGo.SetActive(false);
            }
        }

        private void onEnabledWarningEventHandler(SequencerItem source, SequencerItem.EnabledEventArgs args)
        {
            // The clip and sound play only while the body is active. The timer is set either way,
            // so a body shown later starts from the right point.
            if (m_bodyGo.activeSelf)
            {
                PopEmitter.Play();
                playEnableAnimation(args.TimeElapsed);
            }

            // Starting one transition cancels the other timer, so a resume never picks up a stale
            // clip.
            m_disabledTimerActivated = false;
            m_enabledTimerActivated = true;
            // Seeded with the time the sequencer reports as already passed, so a warning received
            // 0.1 s late starts the clip 0.1 s in.
            m_enabledTimer = args.TimeElapsed;
        }

        private void playEnableAnimation(float timeElapsed)
        {
            var track0 = Body.state.SetAnimation(0, POP_ANIMATION, false);
            // Setting TrackTime skips the part of POP that has already elapsed, and the ON loop is
            // queued with zero delay to follow it.
            track0.TrackTime = timeElapsed;
            Body.state.AddAnimation(0, STATIC_ON_ANIMATION, true, 0f);
        }

        private void onDisabledWarningEventHandler(SequencerItem source, SequencerItem.DisabledEventArgs args)
        {
            if (m_bodyGo.activeSelf)
            {
                DepopEmitter.Play();
                playDisableAnimation(args.TimeElapsed);
            }

            m_enabledTimerActivated = false;
            m_disabledTimerActivated = true;
            m_disabledTimer = args.TimeElapsed;
        }

        private void playDisableAnimation(float timeElapsed)
        {
            var track0 = Body.state.SetAnimation(0, DEPOP_ANIMATION, false);
            track0.TrackTime = timeElapsed;
            Body.state.AddAnimation(0, STATIC_OFF_ANIMATION, true, 0f);
        }
    }
}
