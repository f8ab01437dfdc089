/*
 * Moves gravity-driven actors that enter this trigger to TargetTeleporter's position and settles
 * them on the ground there. An arriving actor goes on the target's ignore list so that landing
 * inside the target's trigger does not send it straight back. Leaving a teleporter's trigger
 * removes the actor from that list, which allows the next trip.
 */
using UnityEngine;
using System.Collections.Generic;
using Pankapu.Helper;

namespace Pankapu
{
    public class Teleporter : GameElement
    {
        public Teleporter TargetTeleporter;
        public Collider2D Collider;

        private List<MovableActor> m_ignoreList = new List<MovableActor>();

        public void Ignore(MovableActor actor)
        {
            m_ignoreList.Add(actor);
        }
    
        private void OnTriggerEnter2D(Collider2D collider)
        {
            if (!triggerEnterEnabled ||
                !TargetTeleporter)
            {
                return;
            }

            MovableActor target;
            // Only actors whose behaviour type is Gravity are moved. An actor this teleporter has
            // just received is skipped until it exits.
            if (ColliderUtils.TryGetPositionCollider(collider, out target) &&
                target.Behaviour.Type == AbstractActorMovementBehaviour.EType.Gravity &&
                !m_ignoreList.Contains(target))
            {
                TargetTeleporter.Ignore(target);
                target.ClearGround();
                target.Position = TargetTeleporter.Position;
                (target.Behaviour as GravityActorMovementBehaviour).WarpToGround();
            }
        }

        private void OnTriggerExit2D(Collider2D collider)
        {
            if (!triggerExitEnabled)
            {
                return;
            }

            MovableActor target;
            if (ColliderUtils.TryGetPositionCollider(collider, out target))
            {
                m_ignoreList.Remove(target);
            }
        }
    }
}
