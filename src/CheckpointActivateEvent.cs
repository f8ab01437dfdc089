/*
 * Carries the Checkpoint being activated, the Actor that activated it and whether a life gain is
 * allowed; Door's warp requests true through CheckpointActivateAction.
 */
namespace Pankapu
{
    public class CheckpointActivateEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public CheckpointActivateEvent()
            : base(EEventType.CheckpointActivate)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public Checkpoint Checkpoint { get; set; }
        public Actor Activator { get; set; }
        public bool LifeGainAllowed { get; set; }
        #endregion
    }
}
