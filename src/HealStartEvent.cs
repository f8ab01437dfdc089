/*
 * Event of type HealStart naming, as Source, the actor that starts healing.
 */
namespace Pankapu
{
    /// <summary>
    /// Source starts healing.
    /// </summary>
    public class HealStartEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public HealStartEvent()
            : base(EEventType.HealStart)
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
