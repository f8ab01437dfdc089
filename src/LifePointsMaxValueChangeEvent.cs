namespace Pankapu
{
    /// <summary>
    /// Change of the maximum life points of Target.
    /// </summary>
    public class LifePointsMaxValueChangeEvent : AbstractFeatureMaxValueChangeEvent
    {
        #region Constructors    //==================================

        public LifePointsMaxValueChangeEvent()
            : base(EEventType.LifePointsMaxValueChange)
        {}
        #endregion
    }
}
