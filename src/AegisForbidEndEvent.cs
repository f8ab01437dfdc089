/*
 * Ends a forbid on a list of EAegisType for an IAegisActor; Aegises is not created here, so it
 * stays null until the sender assigns a list.
 */
namespace Pankapu
{
    using System.Collections.Generic;

    public class AegisForbidEndEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public AegisForbidEndEvent()
            : base(EEventType.AegisForbidEnd)
        { }
        #endregion
        #region Definition - event specific properties     //==========================

        public IAegisActor Target { get; set; }
        public List<EAegisType> Aegises { get; set; }
        #endregion
    }
}
