/*
 * Tagged EEventType.BlockStart, it carries only the Actor that starts blocking.
 */
namespace Pankapu
{
    public class BlockStartEvent : AbstractEvent
    {
        #region Constructors    //======================================

        public BlockStartEvent()
            : base(EEventType.BlockStart)
        {}
        #endregion
        
        #region Definition - event specific properties     //==========================

        public Actor Actor { get; set; }
        #endregion
    }
}
