namespace Pankapu
{
    /// <summary>
    /// A pause of PauseType starts. FirstPage is the book menu page to open (0: the default
    /// page).
    /// </summary>
    public class PauseStartEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public PauseStartEvent()
            : base(EEventType.PauseStart)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public EPauseType PauseType { get; set; }
        public BookMenuPage.EIdentifier FirstPage { get; set; }
        #endregion
    }
}
