using UnityEngine;

namespace Pankapu
{
    /// <summary>
    /// Main screen demo menu button.
    /// </summary>
    public class MainScreenDemoMenuButton : MenuElement
    {
        /// <summary>
        /// Localization.
        /// </summary>
        public LocalizedUIText LocalizedText;

        /// <summary>
        /// Sets the level information.
        /// </summary>
        /// <param name="chapter">Chapter.</param>
        /// <param name="level">Level.</param>
        public void SetLevelInfo(int chapter, int level)
        {
            // For example chapter 1, level 2 gives the key "LEVELNAME_01_02".
            LocalizedText.Localization.Key = "LEVELNAME_" + chapter.ToString("00") + "_" + level.ToString("00");
            // Not forced, so the text reloads only if the key or language actually changed.
            LocalizedText.UpdateText();
        }
    }
}
