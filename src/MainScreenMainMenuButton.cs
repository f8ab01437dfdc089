using UnityEngine;

namespace Pankapu
{
    /// <summary>
    /// Main screen main menu button.
    /// </summary>
    public class MainScreenMainMenuButton : MenuElement
    {
    }
}
