namespace Pankapu
{
    /// <summary>
    /// Change of the maximum value of a feature of Target, added or set.
    /// </summary>
    public abstract class AbstractFeatureMaxValueChangeEvent : AbstractEvent
    {
        #region Constructors    //==================================

        protected AbstractFeatureMaxValueChangeEvent(EEventType type)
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
