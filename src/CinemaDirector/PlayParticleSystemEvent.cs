/*
 * Starts the actor's ParticleSystem when the event fires and stops it again in Reverse; a null
 * actor or one without a ParticleSystem is skipped in both.
 */
using UnityEngine;

namespace CinemaDirector
{
    /// <summary>
    /// Event that manages play for particle systems.
    /// </summary>
    [CutsceneItem("Particle System", "Play", CutsceneItemGenre.ActorItem)]
    public class PlayParticleSystemEvent : CinemaActorEvent
    {
        public override void Trigger(GameObject actor)
        {
            if (actor != null)
            {
                ParticleSystem p = actor.GetComponent<ParticleSystem>();
                if (p != null)
                {
                    p.Play();
                }
            }
        }

        /// <summary>
        /// Reverse undoes Trigger by calling Stop, so a reversed event does not leave the system
        /// playing.
        /// </summary>
        public override void Reverse(GameObject actor)
        {
            if (actor != null)
            {
                ParticleSystem p = actor.GetComponent<ParticleSystem>();
                if (p != null)
                {
                    p.Stop();
                }
            }
        }
    }
}
