/*
 * Carries a MovableActor, its Destination and timing values for a move, with an EEasingType curve;
 * the using static import of Pankapu.Helper.Math lets EEasingType be named without qualification.
 */
namespace Pankapu
{
    using static Pankapu.Helper.Math;
    using UnityEngine;

    public class ActorMoveToTargetPositionEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public ActorMoveToTargetPositionEvent()
            : base(EEventType.ActorMoveToTargetPosition)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public MovableActor Actor { get; set; }
        public Vector3 Destination { get; set; }
        public float TimeEplapsed { get; set; }
        public bool DurationSetted { get; set; }
        public float Duration { get; set; }
        public EEasingType Easing { get; set; }
        #endregion
    }
}
