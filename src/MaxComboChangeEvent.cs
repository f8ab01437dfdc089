/*
 * Changes the maximum combo for an EAegisType, with an Air flag, by an integer Modifier applied
 * according to the EOperationType in Operation.
 */
namespace Pankapu
{
	public class MaxComboChangeEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public MaxComboChangeEvent()
            : base(EEventType.MaxComboChange)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public EAegisType Aegis { get; set; }
        public bool Air { get; set; }
        public EOperationType Operation { get; set; }
        public int Modifier { get; set; }
        #endregion
    }
}
