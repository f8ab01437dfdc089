/*
 * Lists demo levels from the Levels array. Start gives each child button its chapter and level so
 * it can show the level name. Validate clears saved game data and loads the first part of the
 * chosen level, and Cancel returns to the main menu through Root.
 */
using System;
using UnityEngine;

namespace Pankapu
{
    /// <summary>
    /// Main screen demo menu.
    /// </summary>
    public class MainScreenDemoMenu : MainScreenAbstractMenu
    {
        /// <summary>
        /// Animator.
        /// </summary>
        public Animator Animator;

        /// <summary>
        /// Level information.
        /// </summary>
        [Serializable]
        public class LevelInfo
        {
            /// <summary>
            /// Defaults point at chapter 1, level 1, part 1.
            /// </summary>
            public int Chapter = 1;
            public int Level = 1;
            public int Part = 1;
        }

        /// <summary>
        /// Levels.
        /// </summary>
        public LevelInfo[] Levels;

        protected override void Awake()
        {
            base.Awake();

            ++DisableValidateButtonCount;
        }

        protected override void Start()
        {
            base.Start();

            // Levels must have at least as many entries as Childs, and each child must be a
            // MainScreenDemoMenuButton, or this loop throws.
            for (int i = 0; i < Childs.Length; ++i)
            {
                (Childs[i] as MainScreenDemoMenuButton).SetLevelInfo(Levels[i].Chapter, Levels[i].Level);
            }
        }

        /// <summary>
        /// Fade in the specified previousPage.
        /// </summary>
        /// <param name="previousPage">Previous page.</param>
        public override void FadeIn(EIdentifier previousPage)
        {
            // Only activates the object; nothing here calls fadeInFinished.
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Fade out the specified nextPage.
        /// </summary>
        /// <param name="nextPage">Next page.</param>
        public override void FadeOut(EIdentifier nextPage)
        {
            base.FadeOut(nextPage);

            // base.FadeOut has already removed focus and hidden the cursor; clearing "in" drives
            // the animator's exit.
            Animator.SetBool("in", false);
        }

        protected override void inputImpl()
        {
            base.inputImpl();

            if (PlayerPreferences.InterfaceInput.Cancel.WasPressed)
            {
                Root.Navigate(EIdentifier.Main);
            }

            if (PlayerPreferences.InterfaceInput.Validate.WasPressed)
            {
                //Reset all player data
                GameDataManager.Singleton.ClearData();

                LevelInfo levelInfo = Levels[SelectedChildIndex];

                // For example, chapter 3, level 7 loads "C03_L07_P01"; the part is always 01.
                Loading.LoadScene("C" + levelInfo.Chapter.ToString("00") + "_L" + levelInfo.Level.ToString("00") + "_P01");
            }
        }
    }
}
