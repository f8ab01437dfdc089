/*
 * Sends the actor's NavMeshAgent toward a fixed world position when fired; the agent computes its
 * own path, and actors without an agent are skipped.
 */
using UnityEngine;
using UnityEngine.AI;

namespace CinemaDirector
{
    /// <summary>
    /// Event that manages set destination for navigation.
    /// </summary>
    [CutsceneItem("Navigation", "Set Destination", CutsceneItemGenre.ActorItem)]
    public class SetDestinationEvent : CinemaActorEvent
    {
        public Vector3 target;

        public override void Trigger(GameObject actor)
        {
            NavMeshAgent agent = actor.GetComponent<NavMeshAgent>();
            if(agent != null)
            {
                agent.SetDestination(target);
            }
        }
    }
}
