/*
 * Drives navigation between the title screen's menus, each identified by an EIdentifier. Navigate
 * fades out the current menu and picks the next one, but the new menu's FadeIn waits. Moving into
 * a sub menu waits for the old menu's FadeOutFinished, while returning to Main also waits for the
 * background animator's TransitionFinished. m_subMenu mirrors the animator's "sub" flag and
 * decides which of the two handlers opens the menu. The first Navigate, called from Start, has no
 * menu to fade out and fades Main in at once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    /// <summary>
    /// Main screen.
    /// </summary>
    public class MainScreen : MonoBehaviour
    {
        /// <summary>
        /// Background animator.
        /// </summary>
        public Animator Background;

        /// <summary>
        /// Background script.
        /// </summary>
        public MainScreenBackground BackgroundScript;

        /// <summary>
        /// Menus.
        /// </summary>
        public MainScreenAbstractMenu[] Menus;

        /// <summary>
        /// Version display.
        /// </summary>
        public Text VersionDisplay;

        /// <summary>
        /// Press validate.
        /// </summary>
        public GameObject PressValidateToPlay;

        /// <summary>
        /// Please wait.
        /// </summary>
        public GameObject PleaseWait;

        /// <summary>
        /// Gamer container.
        /// </summary>
        public GameObject GamerContainer;

        /// <summary>
        /// Gamer pick display.
        /// </summary>
        public Image GamerPicDisplay;

        /// <summary>
        /// Gamer name display.
        /// </summary>
        public Text GamerNameDisplay;

        private MainScreenAbstractMenu m_currentMenu;
        private bool m_subMenu;
        private MainScreenAbstractMenu.EIdentifier m_previousPage = MainScreenAbstractMenu.EIdentifier.None;

        private void Awake()
        {
            PlayerPreferences.Singleton.Load();
        }

        private void Start()
        {
            BackgroundScript.TransitionFinished += OnBackgroundTransitionFinished;

            MenuCursor.Singleton.Visible = false;

            // Each menu gets a back reference and starts hidden; it is shown only through FadeIn.
            for (int i = 0; i < Menus.Length; ++i)
            {
                Menus[i].Root = this;
                Menus[i].gameObject.SetActive(false);
            }

            VersionDisplay.text = "v 2.0.7";

            GameDataManager.Singleton.Load();

            Navigate(MainScreenAbstractMenu.EIdentifier.Main);
        }

        private void OnDestroy()
        {
        }

        private void Update()
        {
        }

        /// <summary>
        /// Navigate the specified id.
        /// </summary>
        /// <param name="id">Identifier.</param>
        public void Navigate(MainScreenAbstractMenu.EIdentifier id)
        {
            // True once any menu has been shown; despite its name, it is false only on the first
            // call.
            bool firstPage = (bool)m_currentMenu;

            if (firstPage)
            {
                if (id == m_currentMenu.ID)
                {
                    return;
                }

                m_previousPage = m_currentMenu.ID;

                // The handler is subscribed for each fade-out and removed in OnFadeOutFinished, so
                // handlers do not pile up across navigations.
                m_currentMenu.FadeOutFinished += OnFadeOutFinished;
                m_currentMenu.FadeOut(id);
            }

            bool subMenu = (id != MainScreenAbstractMenu.EIdentifier.Main);

            // Leaving a sub menu for Main flips the background right away and plays the return
            // sound; OnBackgroundTransitionFinished then fades Main in.
            if (m_subMenu && !subMenu)
            {
                m_subMenu = subMenu;
                Background.SetBool("sub", m_subMenu);

                InterfaceSoundManager.Singleton.ReturnEmitter.Play();
            }

            for (int i = 0; i < Menus.Length; ++i)
            {
                // An id with no matching menu leaves m_currentMenu on the old menu.
                if (Menus[i].ID == id)
                {
                    m_currentMenu = Menus[i];

                    if (!firstPage)
                    {
                        m_currentMenu.FadeIn(m_previousPage);
                    }

                    break;
                }
            }
        }

        private void OnBackgroundTransitionFinished(object sender, EventArgs e)
        {
            // The background also signals when it moves into sub mode; that case is ignored here
            // because OnFadeOutFinished has already shown the menu.
            if (!m_subMenu)
            {
                m_currentMenu.FadeIn(m_previousPage);
            }
        }

        private void OnFadeOutFinished(object sender, EventArgs e)
        {
            (sender as MainScreenAbstractMenu).FadeOutFinished -= OnFadeOutFinished;

            // Example: Main to Play sets sub to true and fades Play in here; Play to Main sets it
            // to false and leaves the fade-in to the background transition.
            m_subMenu = (m_currentMenu.ID != MainScreenAbstractMenu.EIdentifier.Main);
            Background.SetBool("sub", m_subMenu);

            if (m_subMenu)
            {
                m_currentMenu.FadeIn(m_previousPage);
            }
        }
    }
}
