/*
 * Handles the title screen's top menu. While it has focus, Validate acts on the object name of the
 * selected child: it opens the Play or Options menu through Root, loads the credits scene, or
 * quits.
 */
using UnityEngine;

namespace Pankapu
{
    /// <summary>
    /// Main screen main menu.
    /// </summary>
    public class MainScreenMainMenu : MainScreenAbstractMenu
    {
        /// <summary>
        /// Animator.
        /// </summary>
        public Animator Animator;

        /// <summary>
        /// Fade in the specified previousPage.
        /// </summary>
        /// <param name="previousPage">Previous page.</param>
        public override void FadeIn(EIdentifier previousPage)
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Fade out the specified nextPage.
        /// </summary>
        /// <param name="nextPage">Next page.</param>
        public override void FadeOut(EIdentifier nextPage)
        {
            base.FadeOut(nextPage);

            // base.FadeOut has already removed focus and hidden the cursor; this drives the
            // animator's exit.
            Animator.SetBool("in", false);
        }

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Update()
        {
            base.Update();

            // HasFocus is false during fades, so presses made then are ignored.
            if(HasFocus && PlayerPreferences.InterfaceInput.Validate.WasPressed)
            {
                if (SelectedChild.name == "PlayButton")
                {
                    InterfaceSoundManager.Singleton.ValidationEmitter.Play();
                    Root.Navigate(EIdentifier.Play);
                }
                else if (SelectedChild.name == "OptionsButton")
                {
                    InterfaceSoundManager.Singleton.ValidationEmitter.Play();
                    Root.Navigate(EIdentifier.Options);
                }
                else if (SelectedChild.name == "CreditsButton")
                {
                    // Credits.NextScene is set to this scene's name before the credits scene
                    // loads.
                    Credits.NextScene = "MainScreen";
                    Loading.LoadScene("Credits");
                }
                else
                {
                    // Any selected child whose name matches none of the three above quits the
                    // application.
                    Application.Quit();
                }
            }
        }
    }
}
