/*
 * Carries the MovableActor and the AbstractExternalForceZone it entered, tagged
 * EEventType.ActorEnterExternalForceZone through the base constructor; neither property is set
 * here, so both stay null until the sender assigns them.
 */
namespace Pankapu
{
    /// <summary>
    /// Event when an actor enter an external force zone.
    /// </summary>
    public class ActorEnterExternalForceZoneEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public ActorEnterExternalForceZoneEvent()
            : base(EEventType.ActorEnterExternalForceZone)
        { }
        #endregion
        #region Definition - event specific properties     //==========================

        public MovableActor Target { get; set; }
        public AbstractExternalForceZone Zone { get; set; }
        #endregion
    }
}
