/*
 * Runs the key-remapping page. The static RemapType picks the title, and through each item it
 * decides whether keys or controllers are listened for. Validate turns menu input off, subscribes
 * to the selected item's two events and starts listening. Either event unsubscribes and turns
 * input back on; a successful change also refreshes every item and saves the bindings. Cancel
 * returns to Options.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using InControl;

namespace Pankapu
{
    public class MainScreenRemapMenu : MainScreenAbstractMenu
    {
        public enum ERemapType
        {
            Keyboard = 1,
            Pad = 2
        }

        #region Public Fields
        
        public Animator          Animator;
        public LocalizedUIText   Title;
        
        #endregion

        #region Static Field(s)

        public static ERemapType RemapType = ERemapType.Keyboard;

        #endregion

        #region InControl Input Listening

        public override void FadeIn(EIdentifier previousPage)
        {
            gameObject.SetActive(true);

            // Any type other than Keyboard shows the controller title.
            Title.Localization.Key = RemapType == ERemapType.Keyboard ? "MAINMENU_OPTIONS_REMAP_KEYBOARD" : "MAINMENU_OPTIONS_REMAP_CONTROLLER";
            Title.UpdateText();
        }
        
        public override void FadeOut(EIdentifier nextPage)
        {
            base.FadeOut(nextPage);
            Animator.SetBool("in", false);
        }

        #endregion

        #region Override Inheritance Method(s)

        protected override void inputImpl()
        {
            base.inputImpl();

            if (PlayerPreferences.InterfaceInput.Validate.WasPressed)
            {
                // Stays off while the item listens so presses are not also read as menu input; one
                // of the two handlers turns it back on.
                InputEnabled = false;

                var item = SelectedChild as MainScreenRemapMenuItem;

                item.KeyChanged += onKeyChangedEventHandler;
                item.KeyChangeCancelled += onKeyChangeCancelledEventHandler;

                item.ChangeKey();
            }
            else if (PlayerPreferences.InterfaceInput.Cancel.WasPressed)
            {
                InterfaceSoundManager.Singleton.ReturnEmitter.Play();
                Root.Navigate(EIdentifier.Options);
            }
        }

        #endregion

        #region Event Handler(s)

        private void onKeyChangeCancelledEventHandler(object sender, System.EventArgs e)
        {
            removeListener(sender as MainScreenRemapMenuItem);
            
            var item = sender as MainScreenRemapMenuItem;
            item.UpdateDisplay();

            InputEnabled = true;
        }

        private void onKeyChangedEventHandler(object sender, System.EventArgs e)
        {
            // Update display on all items
            removeListener(sender as MainScreenRemapMenuItem);

            // Every item is refreshed because a new binding can unset the same binding on another
            // action.
            foreach (MainScreenRemapMenuItem item in Childs.Items)
            {
                item.UpdateDisplay();
            }

            // Enable input and save bindings
            InputEnabled = true;

            PlayerPreferences.GameInput.SaveBindings();
        }

        #endregion

        #region Method(s)

        /// <summary>
        /// Unsubscribing both events keeps the next validate on this item from adding a second pair
        /// of handlers.
        /// </summary>
        private void removeListener(MainScreenRemapMenuItem item)
        {
            item.KeyChanged         -= onKeyChangedEventHandler;
            item.KeyChangeCancelled -= onKeyChangeCancelledEventHandler;
        }

        #endregion
    }
}
