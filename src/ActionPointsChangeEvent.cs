namespace Pankapu
{
    /// <summary>
    /// Change of the action points of Target.
    /// </summary>
    public class ActionPointsChangeEvent : AbstractFeatureChangeEvent
    {
        #region Constructors    //==================================

        public ActionPointsChangeEvent()
            : base(EEventType.ActionPointsChange)
        {}
        #endregion
    }
}
