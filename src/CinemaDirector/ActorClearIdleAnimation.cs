/*
 * Cutscene event that calls PopIdleAnimation on the actor's ActorAnimator, the counterpart of the
 * PushIdleAnimation call made by ActorSetIdleAnimation; actors without an animator are left alone.
 */
using UnityEngine;

namespace CinemaDirector
{
    [CutsceneItem("Pankapu", "Actor Clear Idle Animation", CutsceneItemGenre.ActorItem)]
    public class ActorClearIdleAnimation : CinemaActorEvent
    {
        public override void Trigger(GameObject Actor)
        {
            Pankapu.ActorAnimator animator = Actor.GetComponent<Pankapu.ActorAnimator>();

            if(animator)
            {
                animator.PopIdleAnimation();
            }
        }
    }
}
