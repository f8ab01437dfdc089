/*
 * Event data tagged EEventType.MemolithCatch; the caught memolith travels as its MemolithData, set
 * on the Memolith property before dispatch.
 */
namespace Pankapu
{
    /// <summary>
    /// Memolith is caught.
    /// </summary>
    public class MemolithCatchEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public MemolithCatchEvent()
            : base(EEventType.MemolithCatch)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public MemolithData Memolith { get; set; }
        #endregion
    }
}
