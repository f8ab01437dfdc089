/*
 * Shows or hides the player HUD through the "visible" bool of its Animator, using a hide counter
 * instead of a flag. Each reason to hide raises HideCount, each matching end lowers it, and the
 * HUD is visible only when the count is exactly 0. The counter starts at 1, so the HUD stays
 * hidden until the first-time level start. Dialog, external-cutscene and pause pauses hide it
 * while they last, and a normal end-reached level end hides it. It also shows ActionPoints once
 * the SwordThrow animyth is caught, listening for catches only until then. When the main character
 * loses life, it replays DamagesContainer.
 */
using UnityEngine;
namespace Pankapu.HUD
{
    /// <summary>
    /// HUD containing player datas.
    /// </summary>
    public class HUD : InSceneSingleton<HUD>
    {
        /// <summary>
        /// Animator that receives the "visible" bool from IsVisible.
        /// </summary>
        public Animator HUDAnimator;

        public AnimythData SwordThrow;
        public GameObject ActionPoints;

        public NebulaContainer NebulaContainer;

        public GameObject DamagesContainer;

        /// <summary>
        /// True only while the AnimythCatch handler is registered, so OnDestroy removes that
        /// handler only if it is still attached.
        /// </summary>
        private bool m_hasAnimythCatchListener = false;

        private bool m_isVisible = false;
        /// <summary>
        /// Starts at 1, so the HUD is hidden until a first-time LevelStart brings the count down to
        /// 0.
        /// </summary>
        private int m_hideCount = 1;
    

        // ==============================================
        #region Accessors
        // ==============================================

        private bool IsVisible
        {
            get { return m_isVisible; }
            set
            {
                m_isVisible = value;
                // The parameter name must match a bool in the animator controller.
                HUDAnimator.SetBool("visible", m_isVisible);
            }
        }

        public int HideCount
        {
            get { return m_hideCount; }
            set
            {
                m_hideCount = value;
                // Example: the count starts at 1; the first level start takes it to 0 and the HUD
                // is visible; a dialog pause takes it to 1 and hides it; the pause end takes it
                // back to 0. Two overlapping pauses need two ends. A negative count also hides,
                // because only exactly 0 shows.
                IsVisible = m_hideCount == 0;
            }
        }
        // -----------------------------------------

        #endregion Accessors
        // ==============================================
        #region MonoBehaviour functions
        // ==============================================

        public override void AwakeImpl()
        {
        }

        void Start()
        {
            // Event registration happens only in play mode.
            if(Application.isPlaying)
            {
                EventDispatcher.Singleton.addEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Display, OnLevelStartEventHandler);
                EventDispatcher.Singleton.addEventHandler(EEventType.LevelEnd, EventDispatcher.EPriority.Display, OnLevelEndEventHandler);
                EventDispatcher.Singleton.addEventHandler(EEventType.PauseStart, EventDispatcher.EPriority.Display, OnPauseStartEventHandler);
                EventDispatcher.Singleton.addEventHandler(EEventType.PauseEnd, EventDispatcher.EPriority.Display, OnPauseEndEventHandler);

                EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Display, onLifePointsChangeEventHandler);
                // If the saved data already holds the catch, ActionPoints is shown at once and no
                // catch listener is added.
                if (GameDataManager.Singleton.HasCaughtAnimyth(SwordThrow.ID))
                {
                    m_hasAnimythCatchListener = false;
                    ActionPoints.SetActive(true);
                }
                else
                {
                    m_hasAnimythCatchListener = true;
                    EventDispatcher.Singleton.addEventHandler(EEventType.AnimythCatch, EventDispatcher.EPriority.Display, OnAnimythCatchEventHandler);
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (m_hasAnimythCatchListener)
                EventDispatcher.Singleton.removeEventHandler(EEventType.AnimythCatch, EventDispatcher.EPriority.Display, OnAnimythCatchEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Display, OnLevelStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.LevelEnd, EventDispatcher.EPriority.Display, OnLevelEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.PauseStart, EventDispatcher.EPriority.Display, OnPauseStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.PauseEnd, EventDispatcher.EPriority.Display, OnPauseEndEventHandler);

            EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Display, onLifePointsChangeEventHandler);
            HUDAnimator = null;
            SwordThrow = null;
            ActionPoints = null;
            NebulaContainer = null;
            DamagesContainer = null;
        }
        // -----------------------------------------

        #endregion MonoBehaviour functions
        // ==============================================
        #region Events handling
        // ==============================================

        private void OnAnimythCatchEventHandler(PankapuEventArgs args)
        {
            AnimythCatchEvent ev = args.Event as AnimythCatchEvent;
            // Compares by reference with the SwordThrow data. Any other animyth is ignored and the
            // listener stays registered.
            if (ev.Animyth == SwordThrow)
            {
                ActionPoints.SetActive(true);

                m_hasAnimythCatchListener = false;
                // Unsubscribes itself after the one catch that matters.
                EventDispatcher.Singleton.removeEventHandler(EEventType.AnimythCatch, EventDispatcher.EPriority.Display, OnAnimythCatchEventHandler);
            }
        }
        
        private void OnPauseStartEventHandler(PankapuEventArgs args)
        {
            PauseStartEvent ev = args.Event as PauseStartEvent;

            switch(args.Priority)
            {
                case EventDispatcher.EPriority.Display:
                    // Only the three types in checkPause change the count, and the same test runs
                    // on pause start and pause end, so the changes pair up.
                    if (checkPause(ev.PauseType))
                        ++HideCount;
                    break;
            }
        }

        private void OnPauseEndEventHandler(PankapuEventArgs args)
        {
            PauseEndEvent ev = args.Event as PauseEndEvent;

            switch (args.Priority)
            {
                case EventDispatcher.EPriority.Display:
                    if (checkPause(ev.PauseType))
                        --HideCount;
                    break;
            }
        }

        private bool checkPause(EPauseType pauseType)
        {
            return (pauseType == EPauseType.Dialog ||
                   pauseType == EPauseType.ExternalCutscene ||
                   pauseType == EPauseType.Pause);
        }

        private void OnLevelStartEventHandler(PankapuEventArgs args)
        {
            LevelStartEvent ev = args.Event as LevelStartEvent;
            // Only a LevelStart flagged FirstTime lowers the count; other level starts leave it
            // unchanged.
            if(ev.FirstTime)
                --HideCount;
        }

        private void OnLevelEndEventHandler(PankapuEventArgs args)
        {
            LevelEndEvent ev = args.Event as LevelEndEvent;
            // Only an end-reached, normal-type level end hides the HUD; other level ends leave it
            // as it is.
            if (ev.EndReason == ELevelEndReason.EndReached && ev.EndType == ELevelEndType.Normal)
                ++HideCount;
        }

        private void onLifePointsChangeEventHandler(PankapuEventArgs args)
        {
            LifePointsChangeEvent ev = args.Event as LifePointsChangeEvent;
            // Reacts only to a loss of life on the main character; gains and other targets are
            // ignored.
            if(ev.Target == GameManager.Singleton.MainCharacter && ev.NewValue < ev.OldValue)
            {
                // Deactivating and then reactivating the container runs its disable and enable
                // again, so the damage feedback restarts on every hit, even if one is already
                // playing.
                DamagesContainer.SetActive(false);
                DamagesContainer.SetActive(true);
            }
        }
        #endregion // Events handling
    }
}
