/*
 * Relays the end of the container's fade-in and fade-out to listeners as FadeInFinished and
 * FadeOutFinished. The two private methods are not called within the class, so they are reached by
 * name.
 */
using UnityEngine;
using System;

namespace Pankapu
{
	public class MemolithFlashContainer : MonoBehaviour 
	{
        #region Events

        public event EventHandler FadeInFinished;
        public event EventHandler FadeOutFinished;

        #endregion

        #region Private Fields

        /// <summary>
        /// One EventArgs instance is reused for every raise.
        /// </summary>
        private EventArgs m_eventArgs = new EventArgs();
        
        #endregion

        private void fadeInFinished()
        {
            if (FadeInFinished != null)
                FadeInFinished(this, m_eventArgs);
        }

        private void fadeOutFinished()
        {
            if (FadeOutFinished != null)        
                FadeOutFinished(this, m_eventArgs); 
        }
    }
}
