namespace Pankapu
{
    /// <summary>
    /// Change of the damage points of Target.
    /// </summary>
    public class DamagePointsChangeEvent : AbstractFeatureChangeEvent
    {
        #region Constructors    //==================================

        public DamagePointsChangeEvent()
            : base(EEventType.DamagePointsChange)
        {}
        #endregion
    }
}
