/*
 * Steers a Steamloat toward the enemy target's collider center unless it is dizzy. Direction eases
 * toward the normalized offset at a rate of Time.deltaTime times DirectionLerpFactor, then feeds
 * the flight speed factor and the facing.
 */
using UnityEngine;

namespace Pankapu
{
    public class SteamloatController
        : ActorController
    {
        #region Editor Members

        public FlyingActorBehaviour Behaviour;

        public float DirectionLerpFactor    = 5f;

        #endregion

        #region Properties
        public Vector2 Direction
        {
            get; private set;
        }
        #endregion

        #region Methods
        protected override void OnDestroy()
        {
            base.OnDestroy();

            Behaviour = null;
        }

        protected override void initializeVars()
        {
            Direction = Vector2.zero;
        }
        
        protected override void compute(float deltaTime)
        {
            if (!Target.IsDizzy)
            {
                Vector3 targetPosition = InSceneSingleton<GameManager>.Singleton.EnemyTarget.PositionCollider.Bounds.center;
                Vector2 rawDir = (targetPosition - (Vector3)Position).normalized;

                // At 60 frames per second and the default factor of 5, each step covers about 8%
                // of the remaining gap; while the actor is dizzy, Direction and the speed factor
                // keep their last values.
                Direction = Vector2.Lerp(Direction, rawDir, Time.deltaTime * DirectionLerpFactor);

                Behaviour.SpeedFactor = new Vector2(Direction.x, Direction.y);
                Target.LookingToTheRight = Direction.x > 0;
            }
        }
        #endregion
    }
}
