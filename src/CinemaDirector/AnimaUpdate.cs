/*
 * Cutscene event that sets the actor's Anima base colour and then calls UpdateDisplayProperties,
 * so the new colour is used for display; actors without an Anima are ignored.
 */
using UnityEngine;

namespace CinemaDirector
{
    [CutsceneItem("Pankapu", "Anima Update", CutsceneItemGenre.ActorItem)]
    public class AnimaUpdate : CinemaActorEvent
    {
        public Color BaseColor = Color.white;

        public override void Trigger(GameObject Actor)
        {
            Pankapu.Anima anima = Actor.GetComponent<Pankapu.Anima>();

            if(anima)
            {
                anima.BaseColor = BaseColor;

                anima.UpdateDisplayProperties();
            }
        }
    }
}
