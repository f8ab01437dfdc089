/*
 * Tagged EEventType.ActorThrowEnd, its only payload is the MovableActor whose throw ends.
 */
namespace Pankapu
{
    public class ActorThrowEndEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public ActorThrowEndEvent()
            : base(EEventType.ActorThrowEnd)
        {}
        #endregion
        #region Definition - event specific properties     //==========================
        
        public MovableActor Actor { get; set; }
        #endregion
    }
}
