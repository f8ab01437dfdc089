/*
 * Tagged EEventType.BlockEnd, it carries only the Actor whose block ends.
 */
namespace Pankapu
{
    public class BlockEndEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public BlockEndEvent()
            : base(EEventType.BlockEnd)
        {}
        #endregion
        #region Definition - event specific properties     //==========================
        
        public Actor Actor { get; set; }
        #endregion
    }
}
