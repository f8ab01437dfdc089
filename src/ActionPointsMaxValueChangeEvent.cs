namespace Pankapu
{
    /// <summary>
    /// Change of the maximum action points of Target.
    /// </summary>
    public class ActionPointsMaxValueChangeEvent : AbstractFeatureMaxValueChangeEvent
    {
        #region Constructors    //==================================

        public ActionPointsMaxValueChangeEvent()
            : base(EEventType.ActionPointsMaxValueChange)
        {}
        #endregion
    }
}
