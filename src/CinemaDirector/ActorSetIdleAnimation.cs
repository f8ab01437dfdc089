/*
 * Cutscene event that passes a named animation to the actor's ActorAnimator through
 * PushIdleAnimation; ActorClearIdleAnimation pops it again. Actors without an animator are
 * skipped.
 */
using UnityEngine;

namespace CinemaDirector
{
    [CutsceneItem("Pankapu", "Actor Set Idle Animation", CutsceneItemGenre.ActorItem)]
    public class ActorSetIdleAnimation : CinemaActorEvent
    {
        [CinemaDirectorSpineAnimation]
        public string Animation;

        public override void Trigger(GameObject Actor)
        {
            Pankapu.ActorAnimator animator = Actor.GetComponent<Pankapu.ActorAnimator>();

            if(animator)
            {
                animator.PushIdleAnimation(Animation);
            }
        }
    }
}
