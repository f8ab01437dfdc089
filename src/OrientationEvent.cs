namespace Pankapu
{
    /// <summary>
    /// Target turns to the right or to the left.
    /// </summary>
    public class OrientationEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public OrientationEvent()
            : base(EEventType.Orientation)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public GameElement Target { get; set; }
        public bool LookingToTheRight { get; set; }
        #endregion
    }
}
