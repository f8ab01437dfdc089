namespace Pankapu
{
    /// <summary>
    /// A state (freeze, burn, vulnerability...) is added to or removed from Target.
    /// </summary>
    public class StateChangeEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public StateChangeEvent()
            : base(EEventType.StateChange)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public Actor Target { get; set; }
        public EState State { get; set; }
        public bool Add { get; set; }
        #endregion
    }
}
