/*
 * Starts dizziness on an Actor with its source, weapon, reason, push-back distance and duration,
 * and flags for disabling actor hits and gravity and for cancelling an attack.
 */
namespace Pankapu
{
    public class DizzinnessStartEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public DizzinnessStartEvent()
            : base(EEventType.DizzinessStart)
        {
            // A sender that never sets Reason still reports Undefined; every other property keeps
            // its default of false, zero or null.
            Reason = EDizzinessReason.Undefined;
        }
        #endregion
        #region Definition - event specific properties     //==========================

        public GameElement Source { get; set; }
        public AbstractWeapon Weapon { get; set; }
        public Actor Actor { get; set; }
        public EDizzinessReason Reason { get; set; }
        public bool CausePushBack { get; set; }
        public float PushBackDistance { get; set; }
        public float PushBackDuration { get; set; }
        public bool DisableActorHit { get; set; }
        public bool DisableGravity { get; set; }
        public bool CancelAttack { get; set; }
        #endregion
    }
}
