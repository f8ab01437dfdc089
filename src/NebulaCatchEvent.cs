/*
 * Event data tagged EEventType.NebulaCatch; it carries only the group of the caught nebula, typed
 * NebulaData.ENabulaGroup, not the nebula's own data.
 */
namespace Pankapu
{
    /// <summary>
    /// A nebula of NebulaGroup is caught.
    /// </summary>
    public class NebulaCatchEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public NebulaCatchEvent()
            : base(EEventType.NebulaCatch)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public NebulaData.ENabulaGroup NebulaGroup { get; set; }
        #endregion
    }
}
