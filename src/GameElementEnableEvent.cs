/*
 * Signals that an element is enabled; the constructor fixes the event type, and the sender sets
 * Element.
 */
namespace Pankapu
{
    /// <summary>
    /// Element is enabled.
    /// </summary>
    public class GameElementEnableEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public GameElementEnableEvent()
            : base(EEventType.GameElementEnable)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        /// <summary>
        /// Stays null until the sender assigns it.
        /// </summary>
        public GameElement Element { get; set; }
        #endregion
    }
}
