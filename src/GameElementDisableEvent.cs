/*
 * Signals that an element is disabled; the constructor fixes the event type, and the sender sets
 * Element.
 */
namespace Pankapu
{
    /// <summary>
    /// Element is disabled.
    /// </summary>
    public class GameElementDisableEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public GameElementDisableEvent()
            : base(EEventType.GameElementDisable)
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
