/*
 * Cutscene action that plays a named animation on the actor while the action runs.
 * BlockingAnimationCount is raised at Trigger and lowered at End, so the two calls must stay
 * paired to keep the counter balanced.
 */
using UnityEngine;

namespace CinemaDirector
{
    [CutsceneItem("Pankapu", "Actor Play Animation", CutsceneItemGenre.ActorItem)]
    public class ActorPlayAnimation : CinemaActorAction
    {
        [CinemaDirectorSpineAnimation]
        public string Animation;
        public bool Loop;

        public override void Trigger(GameObject Actor)
        {
            Pankapu.ActorAnimator animator = Actor.GetComponent<Pankapu.ActorAnimator>();

            if(animator)
            {
                animator.BlockingAnimationCount++;
                // The start offset is the cutscene's running time minus this item's fire time;
                // e.g. fired at 2 s but triggered at 2.5 s, the animation starts 0.5 s in.
                animator.PlayAnimation(Animation, Loop, Cutscene.RunningTime - Firetime, 0f);
            }
        }

        public override void End(GameObject Actor)
        {
            Pankapu.ActorAnimator animator = Actor.GetComponent<Pankapu.ActorAnimator>();

            if (animator)
            {
                animator.BlockingAnimationCount--;
            }
        }
    }
}
