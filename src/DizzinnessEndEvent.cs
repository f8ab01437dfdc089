/*
 * Ends dizziness on an Actor, carrying the source GameElement, weapon, reason and the push-back,
 * actor-hit and gravity flags; it has no push-back distance or duration, unlike
 * DizzinnessStartEvent.
 */
namespace Pankapu
{
    public class DizzinnessEndEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public DizzinnessEndEvent()
            : base(EEventType.DizzinessEnd)
        { }
        #endregion
        #region Definition - event specific properties     //==========================

        public GameElement Source { get; set; }
        public AbstractWeapon Weapon { get; set; }
        public Actor Actor { get; set; }
        public EDizzinessReason Reason { get; set; }
        public bool CausePushBack { get; set; }
        public bool DisableActorHit { get; set; }
        public bool DisableGravity { get; set; }
        #endregion
    }
}
