using System;
using UnityEngine;

namespace Pankapu
{
    /// <summary>
    /// Main screen abstract menu.
    /// </summary>
    public abstract class MainScreenAbstractMenu : AbstractMenu
    {
        /// <summary>
        /// Identifier.
        /// </summary>
        public enum EIdentifier
        {
            None = -1,
            Main = 0,
            Play = 1,
            Options = 2,
            Remap = 3,
            Demo = 4
        }

        /// <summary>
        /// Identifier.
        /// </summary>
        public EIdentifier ID;

        /// <summary>
        /// Root.
        /// </summary>
        public MainScreen Root { get; set; }

        /// <summary>
        /// Occurs when fade in finished.
        /// </summary>
        public event EventHandler FadeInFinished;

        /// <summary>
        /// Occurs when fade out finished.
        /// </summary>
        public event EventHandler FadeOutFinished;

        /// <summary>
        /// Main screen menus do not take focus automatically; MainScreen gives focus through the
        /// fade events.
        /// </summary>
        private void Reset()
        {
            AutoFocus = false;
        }

        /// <summary>
        /// Fade in the specified previousPage.
        /// </summary>
        /// <param name="previousPage">Previous page.</param>
        public abstract void FadeIn(EIdentifier previousPage);

        /// <summary>
        /// Fade in finished.
        /// </summary>
        protected virtual void fadeInFinished()
        {
            if (FadeInFinished != null)
            {
                FadeInFinished(this, new EventArgs());
            }

            // Input focus and the cursor come back only after the fade-in completes.
            HasFocus = true;

            MenuCursor.Singleton.Visible = true;
        }

        /// <summary>
        /// Fade out the specified nextPage.
        /// </summary>
        /// <param name="nextPage">Next page.</param>
        public virtual void FadeOut(EIdentifier nextPage)
        {
            // Focus is dropped at once, so input is ignored while the fade-out is running.
            HasFocus = false;
            MenuCursor.Singleton.Visible = false;
        }

        /// <summary>
        /// Fade out finished.
        /// </summary>
        protected virtual void fadeOutFinished()
        {
            // Deactivated before listeners run, so MainScreen can activate the next page inside
            // the handler.
            gameObject.SetActive(false);

            if (FadeOutFinished != null)
            {
                FadeOutFinished(this, new EventArgs());
            }
        }
    }
}
