/*
 * Announces an unlocked EAegisType; unlike the other events here, its payload Aegis is a public
 * field rather than a property.
 */
namespace Pankapu
{
    using UnityEngine;

    public class AegisUnlockEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public AegisUnlockEvent() : base(EEventType.AegisUnlock)
        {}
        #endregion

        #region Definition - public     //=============================

        public EAegisType Aegis;
        #endregion
    }
}
