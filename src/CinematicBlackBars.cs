/*
 * Slides cinematic black bars in and out when cut scenes that request them start and end. Show and
 * Hide take the top bar's current height as the start and set a tween toward kTop or kBottom. The
 * tween's length follows the distance and Speed, so reversing partway continues from where the
 * bars are. Update eases the top bar to the tween value and the bottom bar to its negation, and
 * turns both bars off once a hide tween completes.
 */
using UnityEngine;
using Pankapu;
using UnityEngine.UI;

namespace Pankapu
{
    public class CinematicBlackBars : MonoBehaviour
    {
        #region Public
        #region Unity inspector

        public RectTransform    TopBar;
        public RectTransform    BottomBar;

        /// <summary>
        /// Units per second; the full 80-unit travel at 80 takes one second.
        /// </summary>
        public float            Speed = 80f;
        public Helper.Math.EEasingType Easing;
        public Animator         Animator;

        [Header("Sounds")]
        public FMODUnity.StudioEventEmitter FadeInEmitter;
        public FMODUnity.StudioEventEmitter FadeOutEmitter;

        #endregion
        #endregion
        
        #region Private
        #region Unity events

        private void OnEnable()
        {
            EventDispatcher.Singleton.addEventHandler(EEventType.CutSceneStart, EventDispatcher.EPriority.Display, OnCutSceneStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.CutSceneEnd, EventDispatcher.EPriority.Display, OnCutSceneEndEventHandler);
        }

        private void OnDisable()
        {
            EventDispatcher.Singleton.removeEventHandler(EEventType.CutSceneStart, EventDispatcher.EPriority.Display, OnCutSceneStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.CutSceneEnd, EventDispatcher.EPriority.Display, OnCutSceneEndEventHandler);
        }

        private void Update()
        {
            if (m_tweenEnabled)
            {
                m_tweenTimer += Time.deltaTime;
                // The flag clears on the frame the timer passes the duration, but the value below
                // is still applied that frame, so the bars reach their end position.
                m_tweenEnabled = m_tweenTimer < m_tweenTimerDuration;
                
                float value = Helper.Math.Ease(Easing, m_tweenTimer, m_tweenStartValue, m_tweenModifierValue, m_tweenTimerDuration, true);
                
                Vector3 position = TopBar.anchoredPosition;
                position.y = value;
                TopBar.anchoredPosition = position;
                
                position = BottomBar.anchoredPosition;
                // The bottom bar mirrors the top one below its anchor.
                position.y = -value;
                BottomBar.anchoredPosition = position;

                if (!m_tweenEnabled && m_hide)
                {
                    TopBar.gameObject.SetActive(false);
                    BottomBar.gameObject.SetActive(false);
                }
            }
        }

        #endregion

        #region State changes

        private void Show()
        {
            TopBar.gameObject.SetActive(true);
            BottomBar.gameObject.SetActive(true);
            
            m_hide = false;

            m_tweenStartValue = TopBar.anchoredPosition.y;
            // Example: from the hidden height 80 the change is -80 and the duration 80 / 80 = 1
            // second; if the bar is already at kTop, the duration is 0 and no tween or sound
            // starts.
            m_tweenModifierValue = kTop - m_tweenStartValue;
            m_tweenTimerDuration = Mathf.Abs(m_tweenModifierValue) / Speed;

            m_tweenEnabled = m_tweenTimerDuration > 0f;
            m_tweenTimer = 0f;

            if (m_tweenEnabled)
                FadeInEmitter.Play();
        }

        private void Hide()
        {
            m_hide = true;
            
            m_tweenStartValue = TopBar.anchoredPosition.y;
            // The bars stay active while sliding out and are deactivated by Update only at the end
            // of the tween.
            m_tweenModifierValue = kBottom - m_tweenStartValue;
            m_tweenTimerDuration = Mathf.Abs(m_tweenModifierValue) / Speed;

            m_tweenEnabled = m_tweenTimerDuration > 0f;
            m_tweenTimer = 0f;

            if (m_tweenEnabled)
                FadeOutEmitter.Play();
        }

        #endregion

        #region Event handlers

        private void OnCutSceneStartEventHandler(PankapuEventArgs args)
        {
            CutSceneStartEvent cutSceneEvent = args.Event as CutSceneStartEvent;

            // Cut scenes with black bars disabled leave the bars as they are.
            if (cutSceneEvent.BlackbarsEnabled)
                Show();
        }

        private void OnCutSceneEndEventHandler(PankapuEventArgs args)
        {
            CutSceneEndEvent cutSceneEvent = args.Event as CutSceneEndEvent;

            if (cutSceneEvent.BlackbarsEnabled)
                Hide();
        }

        #endregion

        #endregion

        #region Private storage
        /// <summary>
        /// kTop is the shown offset and kBottom the hidden one; the bottom bar uses the negated
        /// value.
        /// </summary>
        private const float     kTop = 0f;
        private const float     kBottom = 80f;

        private bool            m_tweenEnabled;
        private float           m_tweenTimer;
        private float           m_tweenTimerDuration;
        private float           m_tweenStartValue;
        private float           m_tweenModifierValue;

        private bool            m_hide;
        #endregion
    }
}
