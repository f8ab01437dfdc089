/*
 * Event data tagged EEventType.MytholithCatch; the caught mytholith travels as its MytholithData
 * in the Mytholith property.
 */
namespace Pankapu
{
    /// <summary>
    /// Mytholith is caught.
    /// </summary>
    public class MytholithCatchEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public MytholithCatchEvent()
            : base(EEventType.MytholithCatch)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public MytholithData Mytholith { get; set; }
        #endregion
    }
}
