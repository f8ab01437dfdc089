/*
 * Base for per-actor movement components. Execute skips actors that are not in game, spawning or
 * despawning, and otherwise calls the subclass's ComputeMovement only while this component is
 * enabled and the actor is not freezing.
 */
using UnityEngine;

namespace Pankapu
{
    public abstract class AbstractActorMovementBehaviour : MonoBehaviour
    {
        public MovableActor Actor;

        public abstract EType Type { get; }

        protected virtual void OnDestroy()
        {
            Actor = null;
        }

        public void Execute()
        {
            if (!Actor.IsInGame && !Actor.IsSpawning && !Actor.IsDespawning)
                return;

            if ((enabled) && (!Actor.IsFreezing))
                ComputeMovement(CurrentDeltaTime);
        }

        public virtual Vector2 GravityDirection { get; set; }
        public virtual Vector2 GravityPerpendicularDirection
        {
            get { return Vector2.zero; }
        }
        public virtual Vector2 LocalVelocity { get; set; }

        public float CurrentDeltaTime
        {
            // Scaled by the actor's own TimeScale: with Time.deltaTime 0.02 and TimeScale 0.5, the
            // step is 0.01.
            get { return Time.deltaTime * Actor.TimeScale; }
        }
        public abstract void ComputeMovement(float deltaTime);

        #region Inner Types
        public enum EType
        {
            Gravity,
            StuckOnWall,
            Flying,
            Jump,
        }
        #endregion
    }
}
