/*
 * Wind zone that adds a constant push to any actor passed to checkImpl, using a velocity fixed at
 * Awake to the normalized Direction times Speed; the defaults give (0, 4, 0).
 */
using UnityEngine;

namespace Pankapu
{
    public class WindAdditiveZone : AbstractExternalForceZone
    {
        //== Public members ==//
        public Vector2 Direction = Vector2.up;
        public float Speed = 4f;

        //== Private members ==//
        private Vector3 m_velocity;


        //== Public core methods ==//
        public override EExternalForceZoneType ZoneType
        { 
            get { return EExternalForceZoneType.Wind; } 
        }


        protected override void Awake()
        {
            base.Awake();

            computeVelocity();
        }


        //== Private methods ==//
        private void computeVelocity()
        {
            // Normalizing lets Speed alone set the magnitude: Direction (1, 1) with Speed 4 gives
            // about (2.83, 2.83). Edits to Direction or Speed after Awake are not picked up.
            m_velocity = Direction.normalized * Speed;
        }


        //== Protected methods ==//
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
            // Returned as set, without normalizing.
            return Direction;
        }
        public override Vector3 GetVelocity(MovableActor actor)
        {
            return m_velocity;
        }
    }
}
