/*
 * Starts a throw for a MovableActor with Power and Angle as plain floats; nothing here checks
 * their range or unit, so handlers receive whatever the sender sets.
 */
namespace Pankapu
{
    using UnityEngine;

    public class ActorThrowStartEvent : AbstractEvent
    {
        #region Constructors    //============================================

        public ActorThrowStartEvent()
            : base(EEventType.ActorThrowStart)
        {}
        #endregion
        #region Definition - event specific properties     //======================
        
        public MovableActor Actor { get; set; }
        public float Power { get; set; }
        public float Angle { get; set; }
        #endregion
    }
}
