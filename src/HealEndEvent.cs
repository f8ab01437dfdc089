/*
 * Event of type HealEnd naming, as Source, the actor that stops healing.
 */
namespace Pankapu
{
    /// <summary>
    /// Source stops healing.
    /// </summary>
    public class HealEndEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public HealEndEvent()
            : base(EEventType.HealEnd)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        /// <summary>
        /// Null until set, as the constructor does not assign it.
        /// </summary>
        public Actor Source { get; set; }
        #endregion
    }
}
