namespace Pankapu
{
    /// <summary>
    /// Occurs when a new aegis is taken, when the change of weapon is finished, after the animation.
    /// </summary>
	public class AegisChangeEndEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public AegisChangeEndEvent()
            : base(EEventType.AegisChangeEnd)
        { }
        #endregion
        #region Definition - event specific properties     //==========================

        public Actor Target { get; set; }
        public EAegisType AegisType { get; set; }
        #endregion
    }
}
