/*
 * Horizontal conveyor zone that affects an actor only while that actor's Ground is the assigned
 * Ground object, pushing it left or right at Speed. An actor can step onto or off the belt without
 * entering or leaving the zone. For that case it listens for GroundChange events while enabled and
 * re-runs the inherited check for actors already inside.
 */
using System;
using UnityEngine;

namespace Pankapu
{
    public class TreadmillZone : AbstractExternalForceZone
    {
        //== Public definitions ==//
        public enum EDirection
        {
            Left,
            Right
        }


        //== Public members ==//
        public GameObject Ground;
        public EDirection Direction;
        public float Speed = 5f;


        //== Public core methods ==//
        public override EExternalForceZoneType ZoneType
        { 
            get { return EExternalForceZoneType.Treadmill; } 
        }


        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Paired with the removal in OnDisable, so a disabled treadmill receives no ground
            // events.
            EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Indicator, onGroundChangeEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Indicator, onGroundChangeEventHandler);
        }


        //== Private methods ==//
        private void onGroundChangeEventHandler(PankapuEventArgs args)
        {
            GroundChangeEvent eve = args.Event as GroundChangeEvent;
            MovableActor actor = eve.Target as MovableActor;

            // Ground changes of actors outside this zone are ignored; m_actorsInside is inherited.
            if (m_actorsInside.Contains(actor))
            {
                check(actor);
            }
        }


        //== Protected methods ==//
        protected override bool checkImpl(MovableActor actor)
        {
            // Reference comparison: standing on any other object, or on nothing, fails the check.
            return actor.Ground == Ground;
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
            // Unit vector along the belt; the magnitude comes only from GetVelocity.
            return Direction == EDirection.Right ? Vector3.right : Vector3.left;
        }

        public override Vector3 GetVelocity(MovableActor actor)
        {
            // Speed 5 with Left gives (-5, 0, 0).
            return new Vector3(Direction == EDirection.Right ? Speed : -Speed, 0f, 0f);
        }
    }
}
