/*
 * Event data tagged EEventType.MudjinCountChange: Modifier is combined with the mudjin count of
 * Chapter in the way Operation, an EOperationType, selects.
 */
namespace Pankapu
{
    /// <summary>
    /// The mudjin count of Chapter changes.
    /// </summary>
    public class MudjinCountChangeEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public MudjinCountChangeEvent()
            : base(EEventType.MudjinCountChange)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public int Modifier { get; set; }
        public EOperationType Operation { get; set; }
        public int Chapter { get; set; }
        #endregion
    }
}
