/*
 * Shows the play and erase buttons for a chosen save slot. FadeIn and FadeOut take effect
 * immediately: they switch activation and focus, and FadeOut raises FadeOutFinished before
 * deactivating. HasGameData adapts the Play label and hides the second child for an empty slot.
 */
using System;

namespace Pankapu
{
    public class MainScreenPlayMenuButtons : MenuContainer
    {
        #region Fields
        
        public LocalizedUIText PlayButtonText;
        public LocalizationInfo StartKey;
        public LocalizationInfo ContinueKey;
        
        public MainScreenPlayMenu Parent { get; set; }

        #endregion

        #region Events
        
        public event System.EventHandler FadeOutFinished;
        
        #endregion
 
        #region Unity A-Method(s)
        
        private void Awake()
        {
            DisableCancelButtonCount++;
        }
        
        #endregion

        #region Method(s)
        
        public void FadeIn()
        {
            gameObject.SetActive(true);
            fadeInFinished();
        }

        private void fadeInFinished()
        {
            HasFocus = true;
        }

        public void FadeOut()
        {
            HasFocus = false;
            fadeOutFinished();
        }

        private void fadeOutFinished()
        {
            // Raised before SetActive(false), so listeners run while the buttons are still active.
            if (FadeOutFinished != null)
                FadeOutFinished.Invoke(this, new EventArgs());

            gameObject.SetActive(false);
        }

        public bool HasGameData
        {
            set
            {
                PlayButtonText.Localization = value ? ContinueKey : StartKey;
                PlayButtonText.UpdateText();

                // The container's second child is shown only when the slot has data.
                Childs[1].gameObject.SetActive(value);
            }
        }

        #endregion
    }
}
