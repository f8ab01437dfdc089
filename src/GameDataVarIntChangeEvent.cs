/*
 * Carries a change to an int game variable: the constructor fixes the event type, and the sender
 * sets the variable name and the amount.
 */
namespace Pankapu
{
    /// <summary>
    /// The int game variable Variable changes by Modifier.
    /// </summary>
    public class GameDataVarIntChangeEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public GameDataVarIntChangeEvent()
            : base(EEventType.GameDataVarIntChange)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        /// <summary>
        /// Both properties stay at their defaults until the sender sets them.
        /// </summary>
        public string Variable { get; set; }
        public int Modifier { get; set; }
        #endregion
    }
}
