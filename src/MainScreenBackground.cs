using System;
using UnityEngine;

namespace Pankapu
{
    /// <summary>
    /// Main screen background.
    /// </summary>
    public class MainScreenBackground : MonoBehaviour
    {
        /// <summary>
        /// Occurs when transition finished.
        /// </summary>
        public event EventHandler TransitionFinished;

        /// <summary>
        /// Not called from code; it is a target for an animation event on the background animator.
        /// </summary>
        private void transitionFinished()
        {
            if (TransitionFinished != null)
            {
                TransitionFinished(this, new EventArgs());
            }
        }
    }
}
