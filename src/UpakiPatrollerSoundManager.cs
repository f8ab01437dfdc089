/*
 * Plays the patroller's wing sound: while enabled it listens to the animator's events and plays
 * FlyEmitter on each "wingsSFX" event key.
 */
using UnityEngine;
using Spine;
using FMODUnity;

namespace Pankapu
{
    public class UpakiPatrollerSoundManager : EnemySoundManager
    {
        #region Attributes

        #region Public
        
        public ActorAnimator Animator;

        public StudioEventEmitter FlyEmitter;

        #endregion

        public UpakiPatrollerSoundManager()
        {
        }

        #endregion

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            // Attributes
            Animator = null;

            FlyEmitter = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            
            // Subscribed in OnEnable and removed in OnDisable, so Animator must be assigned before
            // the component is enabled.
            Animator.AnimationEvent += onAnimationEvent;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            
            Animator.AnimationEvent -= onAnimationEvent;
        }

        #region General Methods

        private void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
        {
            if (e.Data.Name == "wingsSFX")
            {
                FlyEmitter.Play();
            }
        }

        #endregion
    }
}
