/*
 * Mirror of the enter event for leaving a zone, tagged EEventType.ActorExitExternalForceZone;
 * Target and Zone are plain properties that stay null until the sender fills them in.
 */
namespace Pankapu
{
    /// <summary>
    /// Event when an actor exit an external force zone.
    /// </summary>
    public class ActorExitExternalForceZoneEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public ActorExitExternalForceZoneEvent()
            : base(EEventType.ActorExitExternalForceZone)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public MovableActor Target { get; set; }
        public AbstractExternalForceZone Zone { get; set; }
        #endregion
    }
}
