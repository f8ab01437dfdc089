namespace Pankapu
{
    /// <summary>
    /// Change of the resistance points of Target.
    /// </summary>
    public class ResistancePointsChangeEvent : AbstractFeatureChangeEvent
    {
        #region Constructors    //==================================

        public ResistancePointsChangeEvent()
            : base(EEventType.ResistancePointsChange)
        {}
        #endregion
    }
}
