/*
 * Cutscene action that asks the actor's animator to tween its tint from StartTint to EndTint. The
 * fade-in, hold and fade-out lengths are fractions of the action's Duration, multiplied out at
 * Trigger; e.g. Duration 4 with the defaults 0.5, 0 and 0.5 gives 2 s in, no hold and 2 s out.
 */
using UnityEngine;

namespace CinemaDirector
{
    [CutsceneItem("Pankapu", "Actor Tween Tint", CutsceneItemGenre.ActorItem)]
    public class ActorTweenTint : CinemaActorAction
    {
        public Color StartTint = Color.white;
        public Color EndTint = Color.white;
        [HideInInspector]
        public float FadeInDuration = 0.5f;
        Pankapu.Helper.Math.EEasingType FadeInEasing;
        [HideInInspector]
        public float KeepTintDuration = 0.0f;
        [HideInInspector]
        public float FadeOutDuration = 0.5f;
        Pankapu.Helper.Math.EEasingType FadeOutEasing;

        public override void Trigger(GameObject Actor)
        {
            Pankapu.ActorAnimator animator = Actor.GetComponent<Pankapu.ActorAnimator>();

            if (animator)
            {
                float fadeOut = Duration * FadeOutDuration;

                // A fade-out of zero length turns the fade-out phase off through the boolean
                // argument.
                animator.TweenTint(StartTint, EndTint, Duration * FadeInDuration, FadeInEasing, Duration * KeepTintDuration,
                    fadeOut > 0, FadeOutEasing, fadeOut);
            }
        }

        public override void End(GameObject Actor)
        {
            
        }
    }
}
