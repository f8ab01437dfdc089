namespace Pankapu
{
    /// <summary>
    /// Change of the minimum life points of Target.
    /// </summary>
    public class LifePointsMinValueChangeEvent : AbstractFeatureMinValueChangeEvent
    {
        #region Constructors    //==================================

        public LifePointsMinValueChangeEvent()
            : base(EEventType.LifePointsMinValueChange)
        {}
        #endregion
    }
}
