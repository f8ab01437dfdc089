/*
 * Forwards three parameterless private methods to BookMenu, so Unity messages such as animation
 * events on this object can reach InitializeTab, FadeInFinished and FadeOutFinished.
 */
using UnityEngine;

namespace Pankapu
{
    public class BookMenuContainer : MonoBehaviour
    {
        public BookMenu BookMenu;

        private void initializeTab()
        {
            this.BookMenu.InitializeTab();
        }

        private void fadeInFinished()
        {
            this.BookMenu.FadeInFinished();
        }

        private void fadeOutFinished()
        {
            this.BookMenu.FadeOutFinished();
        }
    }
}
