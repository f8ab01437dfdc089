/*
 * Event raised with EEventType.HintOpen, carrying the hint to open; HintAction fills and sends it.
 */
namespace Pankapu
{
    /// <summary>
    /// A hint opens.
    /// </summary>
    public class HintOpenEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public HintOpenEvent()
            : base(EEventType.HintOpen)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        /// <summary>
        /// Copied from HintAction.Hint at each start.
        /// </summary>
        public HintData Hint { get; set; }
        #endregion
    }
}
