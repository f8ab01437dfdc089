/*
 * Plays a Spine animation once when the object starts or is re-enabled, and deactivates the
 * GameObject when a track completes. Disabled is raised on every disable. m_started stops a second
 * play between enables, and OnDisable clears it so the next enable replays.
 */
using Spine;
using Spine.Unity;
using System;
using UnityEngine;

namespace Pankapu
{
    public class SkeletonAnimationAutoDisable : MonoBehaviour
    {
        public event EventHandler Disabled;

	    private EventArgs m_eventArgs = new EventArgs();

        public SkeletonAnimation Animation;

        public string AnimationName = "animation";

        private bool m_started;

        void Start()
        { 
            playAnimation();
        }

        private void OnDestroy()
        {
            Animation = null;
        }

        void OnEnable()
        {
            playAnimation();
        }

        private void OnDisable()
        {
            if(Disabled != null)
            {
                Disabled(this, m_eventArgs);
            }

            m_started = false;
        }
         
        private void playAnimation()
        {
            // If state is still null at OnEnable, the call from Start gets another try.
            if (Animation.state != null && !m_started)
            {
                m_started = true;
                Animation.state.SetAnimation(0, AnimationName, false);

                Animation.state.Complete += onAnimationCompleteEventHandler;

                // Update(0) applies the first frame at once instead of waiting for the next
                // update.
                Animation.Update(0); 
            }

        }

        private void onAnimationCompleteEventHandler(TrackEntry trackEntry)
        { 
            gameObject.SetActive(false);
        }
    }
}
