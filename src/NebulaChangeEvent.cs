/*
 * Event data tagged EEventType.NebulaChange; Aegis picks the aegis by EAegisType, and NewNebula
 * holds the NebulaData that replaces its current one.
 */
namespace Pankapu
{
    /// <summary>
    /// The nebula of Aegis changes to NewNebula.
    /// </summary>
    public class NebulaChangeEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public NebulaChangeEvent()
            : base(EEventType.NebulaChange)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public EAegisType Aegis { get; set; }
        public NebulaData NewNebula { get; set; }
        #endregion
    }
}
