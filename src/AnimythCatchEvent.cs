/*
 * Tagged EEventType.AnimythCatch, its single payload is the AnimythData of the caught Animyth.
 */
namespace Pankapu
{
    public class AnimythCatchEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public AnimythCatchEvent()
            : base(EEventType.AnimythCatch)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public AnimythData Animyth { get; set; }
        #endregion
    }
}
