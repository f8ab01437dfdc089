/*
 * Runs the main screen's save-slot page as a two-stage menu. Slots has focus first; validate on a
 * slot records its index and shows Buttons for it. Cancel on Buttons hides them, and focus returns
 * to Slots when their fade-out event fires. Play starts the game in the recorded slot and loads
 * the book menu or the intro depending on whether that slot had data. Erase deletes the slot,
 * saves and refreshes its display.
 */
using UnityEngine;

using System;

using FMODUnity;
using UnityEngine.SceneManagement;

namespace Pankapu
{
    public class MainScreenPlayMenu : MainScreenAbstractMenu
    {
        #region Public Fields

        public MainScreenPlayMenuSlots   Slots;
        public MainScreenPlayMenuButtons Buttons;

        public StudioEventEmitter        GameEnterEmitter;

        #endregion

        #region Private Fields

        /// <summary>
        /// Captured in DisplayButtons so Play and Erase act on the slot that was validated.
        /// </summary>
        private int m_selectedSlotIndex = 0;
        
        #endregion

        #region Unity A-Method(s)

        protected override void Awake()
        {
            base.Awake();
            DisableValidateButtonCount++;

            // Both sub-containers point back to this menu and start hidden; Slots.FadeIn and
            // DisplayButtons activate them.
            Slots.Parent = Buttons.Parent = this;
            
            Slots.gameObject.SetActive(false);
            Buttons.gameObject.SetActive(false);
        }

        #endregion

        #region InControl Input Listening

        public override void FadeIn(EIdentifier previousPage)
        {
            gameObject.SetActive(true);
            Slots.FadeIn();
        }

        protected override void fadeInFinished()
        {
            base.fadeInFinished();
            Slots.HasFocus = true;
        }

        public override void FadeOut(EIdentifier nextPage)
        {
            base.FadeOut(nextPage);
            Slots.FadeOut();

            // Resets Slots' default child to the first slot.
            Slots.DefaulChild = Slots.Childs[0];
        }

        #endregion

        #region Protected Method(s)

        protected override void Update()
        {
            base.Update();

            // Only the stage holding focus reacts: DisplayButtons moves focus from Slots to
            // Buttons, and HideButtons moves it back through the fade-out event.
            if (HasFocus)
            {
                if (PlayerPreferences.InterfaceInput.Cancel.WasPressed)
                {
                    if (Slots.HasFocus)
                    {
                        Root.Navigate(EIdentifier.Main);
                    }
                    else if (Buttons.HasFocus)
                    {
                        HideButtons();
                    }
                }

                if (PlayerPreferences.InterfaceInput.Validate.WasPressed)
                {
                    if (Slots.HasFocus)
                    {
                        InterfaceSoundManager.Singleton.ValidationEmitter.Play();
                        DisplayButtons();
                    }
                    else if (Buttons.HasFocus)
                    {
                        if (Buttons.SelectedChild.name == "PlayButton")
                        {
                            GameEnterEmitter.Play();

                            // Read before StartGame so the scene choice and BookMenu.FromSave
                            // reflect the slot as it was when validated.
                            var hasSave = GameDataManager.Singleton.HasGameData(m_selectedSlotIndex);

                            GameDataManager.Singleton.StartGame(m_selectedSlotIndex);

                            BookMenu.DefaultPage = BookMenuPage.EIdentifier.Map;
                            BookMenu.FromSave = hasSave;

                            // An existing save opens BookMenu on its map page; an empty slot goes
                            // to the C01_Intro scene.
                            Loading.LoadScene(hasSave ? "BookMenu" : "C01_Intro");
                        }
                        else if (Buttons.SelectedChild.name == "EraseButton")
                        {
                            GameDataManager.Singleton.Delete(m_selectedSlotIndex);
                            GameDataManager.Singleton.Save();

                            Slots.UpdateItem(m_selectedSlotIndex);

                            HideButtons();
                        }
                    }
                }
            }
        }
        
        #endregion
        
        #region Method(s)
        
        public void DisplayButtons()
        {
            m_selectedSlotIndex = Slots.SelectedChildIndex;

            // Buttons picks its Play label and second-child visibility from whether the slot has
            // data.
            Buttons.HasGameData = GameDataManager.Singleton.HasGameData(m_selectedSlotIndex);
            Slots.HighlightSelectedSlot = true;

            Slots.HasFocus = false;
            Buttons.FadeIn();
        }

        public void HideButtons()
        {
            Slots.HighlightSelectedSlot = false;

            // Focus goes back to Slots only when Buttons raises FadeOutFinished, which
            // Buttons.FadeOut does at once, before deactivating itself.
            Buttons.FadeOutFinished += OnButtonsFadeOutFinishedEventHandler;
            Buttons.FadeOut();
        }

        #endregion

        #region Event Handler(s)

        private void OnButtonsFadeOutFinishedEventHandler(object sender, System.EventArgs e)
        {
            Slots.HasFocus = true;
        }
        
        #endregion
    }
}
