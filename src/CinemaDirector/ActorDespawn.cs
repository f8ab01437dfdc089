/*
 * Cutscene event that starts a despawn on the actor's Pankapu.Actor component, selecting the
 * despawn by ID; actors without that component are ignored.
 */
using UnityEngine;

namespace CinemaDirector
{
    [CutsceneItem("Pankapu", "Actor Despawn", CutsceneItemGenre.ActorItem)]
    public class ActorDespawn : CinemaActorEvent
    {
        [CinemaDirectorDespawnID]
        public string DespawnID;

        public override void Trigger(GameObject actor)
        {
            Pankapu.Actor pankapuActor = actor.GetComponent<Pankapu.Actor>();

            if (pankapuActor)
            {
                // An empty ID falls back to the animator's first despawn entry, and that ID is
                // written back into the field, so later triggers of this event reuse it. A null ID
                // does not equal string.Empty and is passed on unchanged.
                if (DespawnID == string.Empty)
                {
                    Pankapu.ActorAnimator animator = actor.GetComponent<Pankapu.ActorAnimator>();

                    if (animator && animator.Despawns.Length > 0)
                    {
                        DespawnID = animator.Despawns[0].ID;
                    }
                }

                pankapuActor.StartDespawn(DespawnID);
            }
        }
    }
}
