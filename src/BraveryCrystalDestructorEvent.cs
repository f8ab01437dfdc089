/*
 * Carries no payload; its EEventType.BraveryCrystalDestructor tag is all it conveys.
 */
namespace Pankapu
{
    public class BraveryCrystalDestructorEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public BraveryCrystalDestructorEvent()
            : base(EEventType.BraveryCrystalDestructor)
        {}
        #endregion
    }
}
