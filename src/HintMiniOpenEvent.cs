/*
 * Event raised with EEventType.HintMiniOpen; HintMini listens for it and displays the carried
 * hint.
 */
namespace Pankapu
{
    /// <summary>
    /// A mini hint opens.
    /// </summary>
    public class HintMiniOpenEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public HintMiniOpenEvent()
            : base(EEventType.HintMiniOpen)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        /// <summary>
        /// Read by HintMini for its sprite and localized description text.
        /// </summary>
        public HintMiniData Hint { get; set; }
        #endregion
    }
}
