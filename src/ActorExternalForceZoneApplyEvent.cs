namespace Pankapu
{
    /// <summary>
    /// Event asking to actor if an external force zone can be applied on it.
    /// </summary>
    public class ActorExternalForceZoneApplyEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public ActorExternalForceZoneApplyEvent()
            : base(EEventType.ActorExternalForceZoneApply)
        { }
        #endregion
        #region Definition - event specific properties     //==========================

        public MovableActor Target { get; set; }
        public AbstractExternalForceZone Zone { get; set; }
        public bool Applied { get; set; }
        #endregion 
    }
}
