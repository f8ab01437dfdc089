/*
 * Event data tagged EEventType.MovementStart; its one property, Target, is typed as any
 * GameElement, not only an actor.
 */
namespace Pankapu
{
    /// <summary>
    /// Target starts moving.
    /// </summary>
    public class MovementStartEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public MovementStartEvent()
            : base(EEventType.MovementStart)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public GameElement Target { get; set; }
        #endregion
    }
}
