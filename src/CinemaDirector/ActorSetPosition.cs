/*
 * Cutscene event that teleports a movable actor to a transform's position; Position must be
 * assigned, as it is read without a check.
 */
using UnityEngine;

namespace CinemaDirector
{
    [CutsceneItem("Pankapu", "Actor Set Position", CutsceneItemGenre.ActorItem)]
    public class ActorSetPosition : CinemaActorEvent
    {
        public Transform Position;

        public override void Trigger(GameObject Actor)
        {
            Pankapu.MovableActor movable = Actor.GetComponent<Pankapu.MovableActor>();
            if (movable)
            {
                movable.Position = Position.position;
                // Ground contact is cleared after the move, and only when the behaviour is a
                // GravityActorMovementBehaviour is WarpToGround then called.
                movable.ClearGround();

                Pankapu.GravityActorMovementBehaviour movement = movable.Behaviour as Pankapu.GravityActorMovementBehaviour;

                if(movement)
                {
                    movement.WarpToGround();
                }
            }
        }
    }
}
