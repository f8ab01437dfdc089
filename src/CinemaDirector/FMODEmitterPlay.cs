/*
 * Plays the actor's FMOD Studio event emitter, first copying this event's ForceOneShot flag onto
 * it, so each trigger applies its own setting; actors without an emitter are ignored.
 */
using UnityEngine;

namespace CinemaDirector
{
    /// <summary>
    /// Event that manages play for FMODEmitter.
    /// </summary>
    [CutsceneItem("Pankapu", "FMODEmitter Play", CutsceneItemGenre.ActorItem)]
    public class FMODEmitterPlay : CinemaActorEvent
    {
        public bool ForceOneShot;

        public override void Trigger(GameObject actor)
        {
            FMODUnity.StudioEventEmitter fmod = actor.GetComponent<FMODUnity.StudioEventEmitter>();
            if(fmod)
            {
                fmod.ForceOneShot = ForceOneShot;
                fmod.Play();
            }
        }
    }
}
