/*
 * Animates an UpakiPatroller through the Body skeleton. It plays RUN whenever an appropriate
 * animation is needed, and on a death despawn it blocks other animations with DEATH, completing
 * the despawn when that animation ends.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Pankapu
{
    public class UpakiPatrollerAnimator
        : DizzyActorAnimator
    {
        #region Editor Members

        public Spine.Unity.SkeletonAnimation Body;

        #endregion

        #region Methods
        protected override void initializeVars()
        { }

        protected override void Awake()
        {
            // Body becomes the skeleton before base.Awake runs.
            Skeleton = Body;

            base.Awake();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();

            Body = null;
        }

        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            // Despawns other than death play nothing here.
            if (e.DespawnID.Equals(DESPAWN_ID_DEATH))
            {
                ++BlockingAnimationCount;

                PlayAnimation(DEATH, Loop: false);
            }
        }

        protected override void PlayAppropriateAnimationImpl()
        {
            PlayAnimation(RUN, Loop: false);
        }
        
        protected override void onAnimationEndEventHandler(Spine.TrackEntry trackEntry)
        {
            base.onAnimationEndEventHandler(trackEntry);

            switch(trackEntry.Animation.Name)
            {
                // Completing the despawn waits for the death animation to end.
                case DEATH:
                    Actor.EndDespawn();
                    break;
            }
        }
        #endregion
    }
}
