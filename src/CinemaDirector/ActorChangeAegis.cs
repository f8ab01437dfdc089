/*
 * Cutscene event that, when fired, switches the actor to the configured aegis type through its
 * IAegisActor component, passing true as the second argument, and does nothing if the actor lacks
 * that component.
 */
using UnityEngine;

namespace CinemaDirector
{
    [CutsceneItem("Pankapu", "Actor Change Aegis", CutsceneItemGenre.ActorItem)]
    public class ActorChangeAegis : CinemaActorEvent
    {
        public Pankapu.EAegisType Aegis;

        public override void Trigger(GameObject Actor)
        {
            Pankapu.IAegisActor aegisActor = Actor.GetComponent<Pankapu.IAegisActor>();
            if(aegisActor != null)
            {
                aegisActor.SelectAegis(Aegis, true);
            }
        }
    }
}
