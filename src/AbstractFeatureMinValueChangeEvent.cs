namespace Pankapu
{
    /// <summary>
    /// Change of the minimum value of a feature of Target, added or set.
    /// </summary>
    public abstract class AbstractFeatureMinValueChangeEvent : AbstractEvent
    {
        #region Constructors    //==================================

        protected AbstractFeatureMinValueChangeEvent(EEventType type)
            : base(type)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public IGameElement Target { get; set; }
        public int Modifier { get; set; }
        public EOperationType Operation { get; set; }
        public EFeatureChangeReason Reason { get; set; }
        #endregion
    }
}
