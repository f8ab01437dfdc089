/*
 * Cutscene event that enables an ItopiaGenerator through SetEnabled, passing this event's own
 * Duration field and easing as the transition settings; actors without a generator are skipped.
 */
using UnityEngine;

namespace CinemaDirector
{
    [CutsceneItem("Pankapu", "ItopiaGenerator Enable", CutsceneItemGenre.ActorItem)]
    public class ItopiaGeneratorEnable : CinemaActorEvent
    {
        public Pankapu.Helper.Math.EEasingType Easing;
        public float Duration = 1;

        public override void Trigger(GameObject actor)
        {
            Pankapu.ItopiaGenerator generator = actor.GetComponent<Pankapu.ItopiaGenerator>();

            if (generator)
            {
                generator.SetEnabled(Duration, Easing);
            }
        }
    }
}
