/*
 * Starts a forbid on the EAegisType values in Aegises for an IAegisActor; the list is not
 * allocated here and stays null until the sender assigns one.
 */
namespace Pankapu
{
    using System.Collections.Generic;

    public class AegisForbidStartEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public AegisForbidStartEvent()
            : base(EEventType.AegisForbidStart)
        { }
        #endregion
        #region Definition - event specific properties     //==========================

        public IAegisActor Target { get; set; }
        public List<EAegisType> Aegises { get; set; }
        #endregion
    }
}
