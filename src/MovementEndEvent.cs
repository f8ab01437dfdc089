/*
 * Event data tagged EEventType.MovementEnd; Target is any GameElement, like the Target of
 * MovementStartEvent for the same movement.
 */
namespace Pankapu
{
    /// <summary>
    /// Target stops moving.
    /// </summary>
    public class MovementEndEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public MovementEndEvent()
            : base(EEventType.MovementEnd)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public GameElement Target { get; set; }
        #endregion
    }
}
