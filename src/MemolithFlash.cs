/*
 * Shows a flash when a memolith is caught. The MemolithCatch event activates the container, shows
 * the memolith's visual, plays a sound and starts a pause action. Once the container's fade-in
 * finishes, the first key press or more than 2 seconds sets the animator's out flag. When the
 * fade-out finishes, it starts a MemolithFlashClosedAction, hides the container and stops the
 * pause. The catch handler is registered only while this component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;

namespace Pankapu
{
	public class MemolithFlash : MonoBehaviour
	{
        #region Public Fields
        
        public MemolithFlashContainer Container;
        public Animator               ContainerAnimator;
        public Image                  MemolithDisplay;
        public StudioEventEmitter     FadeInEmitter;

        #endregion

        #region Private Fields
        
        /// <summary>
        /// Created on the first catch and reused; started in the catch handler and stopped after
        /// fade-out.
        /// </summary>
        private PauseAction m_pauseAction;
        private bool        m_waitForInput;
        private bool        m_timerProgressEnabled;
        private float       m_timerProgress;
        
        #endregion

        #region Unity A-Method(s)

        private void Awake()
        {
            Container.FadeInFinished += OnContainerFadeInFinishedEventHandler;
            Container.FadeOutFinished += OnContainerFadeOutFinishedEventHandler;
        }
        
        private void OnDestroy()
        {
            // The Unity null check skips unsubscribing when the container is already destroyed.
            if (Container)
            {
                Container.FadeInFinished  -= OnContainerFadeInFinishedEventHandler;
                Container.FadeOutFinished -= OnContainerFadeOutFinishedEventHandler;
            }

            ContainerAnimator = null;
            MemolithDisplay   = null;
            FadeInEmitter     = null;

            m_pauseAction     = null;
        }

        #endregion

        #region Event Handler(s)

        private void OnEnable()
        {
            EventDispatcher.Singleton.addEventHandler(EEventType.MemolithCatch, EventDispatcher.EPriority.Indicator, OnMemolithCatchEventHandler);
        }

        private void OnDisable()
        {
            EventDispatcher.Singleton.removeEventHandler(EEventType.MemolithCatch, EventDispatcher.EPriority.Indicator, OnMemolithCatchEventHandler);
        }

        private void Update()
        {
            if (m_timerProgressEnabled)
                m_timerProgress += Time.deltaTime;

            // Both flags are cleared together, so the out transition is requested once per flash.
            if ((m_waitForInput && Input.anyKeyDown) || (m_timerProgressEnabled && m_timerProgress > 2f))
            {
                ContainerAnimator.SetBool("out", true);
                
                m_waitForInput = false;
                m_timerProgressEnabled = false;
            }
        }

        private void OnMemolithCatchEventHandler(PankapuEventArgs args)
        {
            var evt = args.Event as MemolithCatchEvent;

            // Enable container for fade in
            Container.gameObject.SetActive(true);
            MemolithDisplay.sprite = evt.Memolith.BookMenuVisual;
            
            FadeInEmitter.Play();
            
            // Action pause
            if (m_pauseAction == null)
            {
                m_pauseAction = new PauseAction();
                m_pauseAction.PauseType = EPauseType.Memolith;
            }

            m_pauseAction.Start();
        }
        
        private void OnContainerFadeInFinishedEventHandler(object sender, System.EventArgs e)
        {
            m_timerProgressEnabled = true;
            // Reset so each flash gets its own 2-second window.
            m_timerProgress        = 0f;

            m_waitForInput         = true;
        }
        
        private void OnContainerFadeOutFinishedEventHandler(object sender, System.EventArgs e)
        {
            var action = new MemolithFlashClosedAction();
            action.Start();

            Container.gameObject.SetActive(false);

            // Relies on a catch having happened first, since m_pauseAction is created only in the
            // catch handler.
            m_pauseAction.Stop();
        }

        #endregion
    }
}
