/*
 * When fired, freezes the actor's ParticleSystem in its current state with Unity's Pause; a null
 * actor or one without a ParticleSystem is skipped.
 */
using UnityEngine;

namespace CinemaDirector
{
    /// <summary>
    /// Event that manages pause for particle systems.
    /// </summary>
    [CutsceneItem("Particle System", "Pause", CutsceneItemGenre.ActorItem)]
    public class PauseParticleSystemEvent : CinemaActorEvent
    {
        public override void Trigger(GameObject actor)
        {
            if (actor != null)
            {
                ParticleSystem p = actor.GetComponent<ParticleSystem>();
                if (p != null)
                {
                    p.Pause();
                }
            }
        }
    }
}
