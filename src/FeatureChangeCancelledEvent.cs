namespace Pankapu
{
    /// <summary>
    /// Sent by a feature when it refuses a change that would leave its range.
    /// </summary>
    public class FeatureChangeCancelledEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public FeatureChangeCancelledEvent(EFeatureType feature, IGameElement target)
            : base(EEventType.FeatureChangeCancelled)
        {
            Feature = feature;
            Target = target;
        }
        #endregion
        #region Definition - event specific properties     //==========================

        public EFeatureType Feature { get; set; }
        public IGameElement Target { get; set; }
        #endregion
    }
}
