/*
 * Event data tagged EEventType.KeyObjectCatch; its one property holds the KeyObjectData describing
 * the caught object.
 */
namespace Pankapu
{
    /// <summary>
    /// KeyObject is caught.
    /// </summary>
    public class KeyObjectCatchEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public KeyObjectCatchEvent()
            : base(EEventType.KeyObjectCatch)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public KeyObjectData KeyObject { get; set; }
        #endregion
    }
}
