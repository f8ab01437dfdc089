/*
 * Fades the screen by changing the alpha of the Image on this object: FadeOut moves it toward 1
 * (opaque) and FadeIn toward 0, each over half a second, stepped in Update. Dispatcher events
 * drive it: level start fades in, level end fades out, and an external cutscene start stores the
 * scene name and fades out. When a fade out ends, FadeOutComplete either loads the stored cutscene
 * additively and turns off the main game cameras, or starts a pooled LevelChangeAction. When the
 * cutscene reports it has started, the overlay is cleared at once. Its end event turns the cameras
 * back on, unloads the scene and fades in from black.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Opertoon.Panoply;

namespace Pankapu
{
    /// <summary>
    /// Manage camera fadings.
    /// </summary>
    public class CameraFade : InSceneSingleton<CameraFade>
    {
        // ===============================================
        #region Fields
        // ===============================================
        private bool m_isFadingIn = false;
        /// <summary>
        /// Also decides whether reaching the target calls FadeOutComplete. FadeIn clears this flag,
        /// but FadeOut leaves m_isFadingIn as it is, so both flags can be true at the same time.
        /// </summary>
        private bool m_isFadingOut = false;
        /// <summary>
        /// Seconds elapsed since the current fade began; it is reset to 0 by FadeIn and FadeOut.
        /// </summary>
        private float m_fadeTimer = 0f;
        private float m_fadeTimerDuration = 0f;
        /// <summary>
        /// Alpha captured when a fade starts, so a fade that interrupts another one continues from
        /// the alpha already on screen.
        /// </summary>
        private float m_fadeBegin = 0f;
        private float m_fadeTarget = 0f;

        private Image m_image;

        /// <summary>
        /// Scene to load once the fade out finishes. An empty value means a finished fade out
        /// starts a level change instead.
        /// </summary>
        private string m_cutsceneToLoad = string.Empty;
        /// <summary>
        /// Delegate stored once in AwakeImpl and used both to subscribe to and unsubscribe from
        /// PanoplyController.Started.
        /// </summary>
        private EventHandler m_cutsceneStartedEventHandler;
        // -----------------------------------------

        #endregion Fields
        // =================================================
        #region Accessors
        // =================================================
        public bool IsFading
        {
            // True while either direction runs. The setter writes the same value to both flags and
            // is used with false to stop any fade.
            get { return m_isFadingIn || m_isFadingOut; }
            set
            {
                m_isFadingIn = value;
                m_isFadingOut = value;
            }
        }

        public float FadeValue
        {
            // The overlay's alpha. Image.color returns a Color struct, so the setter changes a
            // copy and assigns it back.
            get { return m_image.color.a; }
            set
            {
                Color c = m_image.color;
                c.a = value;
                m_image.color = c;
            }
        }
        #endregion Accessors
        // =================================================
        #region MonoBehaviour functions
        // =================================================
        public override void AwakeImpl()
        {
            // The Image must be on the same GameObject; FadeValue and Update dereference it.
            m_image = GetComponent<Image>();
            m_cutsceneStartedEventHandler = OnCutsceneStartedEventHandler;
            // All four handlers are registered at Display priority, and OnDestroy removes them
            // with the same arguments.
            EventDispatcher.Singleton.addEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Display, OnLevelStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.LevelEnd, EventDispatcher.EPriority.Display, OnLevelEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.ExternalCutsceneStart, EventDispatcher.EPriority.Display, OnExternalCutsceneStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.ExternalCutsceneEnd, EventDispatcher.EPriority.Display, OnExternalCutsceneEndEventHandler);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            m_image = null;
            m_cutsceneStartedEventHandler = null;
            EventDispatcher.Singleton.removeEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Display, OnLevelStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.LevelEnd, EventDispatcher.EPriority.Display, OnLevelEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.ExternalCutsceneStart, EventDispatcher.EPriority.Display, OnExternalCutsceneStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.ExternalCutsceneEnd, EventDispatcher.EPriority.Display, OnExternalCutsceneEndEventHandler);
        }

        private void Update()
        {
            if (IsFading)
            {
                m_fadeTimer += Time.deltaTime;
                // The ratio of elapsed time to duration, clamped at 1 so the alpha stops at the
                // target instead of overshooting. Example: fading in from 1 with duration 0.5,
                // after 0.2 s the ratio is 0.4 and the alpha is 1 + (0 - 1) * 0.4 = 0.6.
                float alpha = Mathf.Min(1.0f, m_fadeTimer / m_fadeTimerDuration);
                FadeValue = m_fadeBegin + (m_fadeTarget - m_fadeBegin) * alpha;
                // Completion is found by comparing the written alpha with the target.
                // FadeOutComplete runs before the flags are cleared.
                if (FadeValue == m_fadeTarget)
                {
                    if (m_isFadingOut)
                        FadeOutComplete();
                    IsFading = false;
                }
            }
        }

        public void FadeIn()
        {
            // Starts from the current alpha, so a FadeIn during a fade out reverses from where the
            // screen is.
            m_fadeBegin = FadeValue;
            m_fadeTarget = 0.0f;
            m_fadeTimer = 0.0f;
            m_fadeTimerDuration = 0.5f;
            m_isFadingIn = true;
            // Clearing the fade-out flag means a fade out that gets interrupted never reaches
            // FadeOutComplete.
            m_isFadingOut = false;
        }

        public void FadeOut()
        {
            m_fadeBegin = FadeValue;
            m_fadeTarget = 1.0f;
            m_fadeTimer = 0.0f;
            m_fadeTimerDuration = 0.5f;
            // m_isFadingIn is left as it is. The target is now 1 and the fade-out flag is set, so
            // Update still calls FadeOutComplete when the alpha reaches 1.
            m_isFadingOut = true;
        }


        private void FadeOutComplete()
        {
            // A non-empty name means an external cutscene start set up this fade out.
            if (m_cutsceneToLoad != string.Empty)
            {
                // The scene is loaded additively so the current scenes stay loaded. The name is
                // cleared so the next fade out takes the level-change branch.
                Loading.LoadScene(m_cutsceneToLoad, LoadSceneMode.Additive);
                m_cutsceneToLoad = string.Empty;

                // The game cameras are turned off while the cutscene plays. Each reference is
                // tested with Unity's object truth check before use.
                GameCamera mainCamera = GameManager.Singleton.MainCamera;
                if (mainCamera)
                {
                    if(mainCamera.Camera)
                        mainCamera.Camera.enabled = false;
                    if(mainCamera.BlackBarsCamera)
                        mainCamera.BlackBarsCamera.enabled = false;
                }
            }
            else
            {
                // When no cutscene is pending, a LevelChangeAction is taken from ActionPool and
                // started.
                LevelChangeAction action = ActionPool<LevelChangeAction>.GetAction();
                action.Start();
            }
        }

        private void OnLevelStartEventHandler(PankapuEventArgs args)
        {
            // Only the Display priority acts, which matches the priority used at registration.
            switch (args.Priority)
            {
                case EventDispatcher.EPriority.Display:
                    FadeIn();
                    break;
            }
        }

        private void OnLevelEndEventHandler(PankapuEventArgs args)
        {
            switch (args.Priority)
            {
                case EventDispatcher.EPriority.Display:
                    FadeOut();
                    break;
            }
        }

        private void OnExternalCutsceneStartEventHandler(PankapuEventArgs args)
        {
            ExternalCutsceneStartEvent ev = args.Event as ExternalCutsceneStartEvent;
            m_cutsceneToLoad = ev.Scene;
            // Subscribes before fading, so the cutscene's start can clear the black overlay left
            // by this fade out.
            PanoplyController.Started += m_cutsceneStartedEventHandler;
            FadeOut();
        }

        private void OnExternalCutsceneEndEventHandler(PankapuEventArgs args)
        {
            ExternalCutsceneEndEvent ev = args.Event as ExternalCutsceneEndEvent;

            GameCamera mainCamera = GameManager.Singleton.MainCamera;
            if (mainCamera)
            {
                if(mainCamera.Camera)
                    mainCamera.Camera.enabled = true;
                if(mainCamera.BlackBarsCamera)
                    mainCamera.BlackBarsCamera.enabled = true;
            }

            // The cutscene scene named by the end event is unloaded, and the cameras are turned
            // back on just before.
            SceneManager.UnloadSceneAsync(ev.Scene);

            // Forcing alpha to 1 makes the fade in always start from full black, whatever the
            // overlay showed while the cutscene ran.
            FadeValue = 1.0f;
            FadeIn();
        }

        private void OnCutsceneStartedEventHandler(object sender, EventArgs e)
        {
            // Clears the overlay at once so the cutscene is visible. The handler then unsubscribes
            // itself, so it runs once per cutscene start.
            FadeValue = 0.0f;
            PanoplyController.Started -= m_cutsceneStartedEventHandler;
        }
        #endregion // MonoBehaviour functions
    }
}
