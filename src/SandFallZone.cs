/*
 * Zone that applies a constant push to any actor passed to checkImpl, using a velocity fixed at
 * Awake as the normalized Direction times Velocity.
 */
using UnityEngine;

namespace Pankapu
{
    public class SandFallZone : AbstractExternalForceZone
    {
        //== Public members ==//
        public Vector2 Direction = Vector2.down;
        public float Velocity = 1f;

        //== Private members ==//
        Vector3 m_velocity;


        //== Public core methods ==//
        public override EExternalForceZoneType ZoneType
        { 
            get { return EExternalForceZoneType.SandFall; } 
        }


        protected override void Awake()
        {
            base.Awake();

            computeVelocity();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }


        //== Private methods ==//
        private void computeVelocity()
        {
            // Normalizing makes Velocity the exact speed: Direction (3, 4) with Velocity 2 gives
            // (1.2, 1.6). It is computed only in Awake, so later edits to Direction or Velocity do
            // not change GetVelocity.
            m_velocity = Direction.normalized * Velocity;
        }


        protected override bool checkImpl(MovableActor actor)
        {
            return true;
        }

        public override bool CheckJumpNeeded
        {
            get { return false; }
        }

        public override bool CheckDirectionNeeded
        {
            get { return false; }
        }


        public override Vector3 GetDirection(MovableActor actor)
        {
            // Returns Direction as set, without normalizing, unlike the velocity.
            return Direction;
        }
        public override Vector3 GetVelocity(MovableActor actor)
        {
            return m_velocity;
        }
    }
}
