/*
 * Cutscene event that stops the actor's FMOD Studio event emitter, the counterpart of
 * FMODEmitterPlay; actors without an emitter are ignored.
 */
using UnityEngine;

namespace CinemaDirector
{
    [CutsceneItem("Pankapu", "FMODEmitter Stop", CutsceneItemGenre.ActorItem)]
    public class FMODEmitterStop : CinemaActorEvent
    {
        public override void Trigger(GameObject actor)
        {
            FMODUnity.StudioEventEmitter fmod = actor.GetComponent<FMODUnity.StudioEventEmitter>();
            if (fmod)
            {
                fmod.Stop();
            }
        }
    }
}
