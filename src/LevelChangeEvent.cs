namespace Pankapu
{
    /// <summary>
    /// The next scene must be loaded.
    /// </summary>
    public class LevelChangeEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public LevelChangeEvent()
            : base(EEventType.LevelChange)
        {}
        #endregion
    }
}
