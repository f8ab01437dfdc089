/*
 * Switches a set of Spine skeletons between a looping swim and a looping static animation,
 * depending on whether the element's position changed since the last check in Run. Pause events
 * freeze or restore the skeletons' time scale.
 */
using UnityEngine;
using Spine.Unity;

namespace Pankapu
{
    public class ChiiBoat : GameElement
    {
        public static string ANIMATION_NAME_SWIM = "OK_swim";
        public static string ANIMATION_NAME_STATIC = "OK_static";


        public SkeletonAnimation[] Skeletons;

        /// <summary>
        /// Seeded in Awake so the first Run does not count the spawn position as a move.
        /// </summary>
        Vector3 m_previousPosition;
        bool m_isSwimming;


        // #####
        protected override void Awake()
        {
            base.Awake();
            m_previousPosition = Position;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Skeletons = null;
        }

        protected override void Start()
        {
            base.Start();
            playAnimation(ANIMATION_NAME_STATIC);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EventDispatcher.Singleton.addEventHandler(EEventType.PauseStart, EventDispatcher.EPriority.Display, OnPauseStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.PauseEnd, EventDispatcher.EPriority.Display, OnPauseEndEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.PauseStart, EventDispatcher.EPriority.Display, OnPauseStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.PauseEnd, EventDispatcher.EPriority.Display, OnPauseEndEventHandler);
        }

        public override void Run()
        {
            base.Run();

            if (!m_isSwimming)
            {
                // Any difference counts as movement and there is no threshold, so even a tiny
                // drift starts the swim loop.
                if (m_previousPosition != Position)
                {
                    m_isSwimming = true;
                    playAnimation(ANIMATION_NAME_SWIM);
                    // The previous position is stored on every swim check, so swimming stops
                    // once the boat has not moved since the last check.
                    m_previousPosition = Position;
                }
            }
            else
            {
                // One Run without movement is enough to return to the static loop.
                if (m_previousPosition == Position)
                {
                    m_isSwimming = false;
                    playAnimation(ANIMATION_NAME_STATIC);
                }
                m_previousPosition = Position;
            }
        }

        // ##### Private Methods
        void playAnimation(string animationName)
        {
            // Replaces track 0 on every skeleton, restarting the loop; Skeletons must be assigned
            // and hold no null entries.
            for (int i = 0; i < Skeletons.Length; i++)
            {
                Skeletons[i].state.SetAnimation(0, animationName, true);
            }
        }

        void OnPauseStartEventHandler(PankapuEventArgs args)
        {
            // Time scale drops to 0 only when IsPlaying is false at pause start, and goes back to
            // 1 only when IsPlaying is true at pause end.
            if (!IsPlaying)
            {
                for (int i = 0; i < Skeletons.Length; i++)
                {
                    Skeletons[i].timeScale = 0f;
                }
            }
        }

        void OnPauseEndEventHandler(PankapuEventArgs args)
        {
            if (IsPlaying)
            {
                for (int i = 0; i < Skeletons.Length; i++)
                {
                    Skeletons[i].timeScale = 1f;
                }
            }
        }
    }
}
