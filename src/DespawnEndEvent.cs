/*
 * Reports a finished despawn of an Actor together with the ActorAnimator.DespawnType that drove
 * it.
 */
namespace Pankapu
{
    public class DespawnEndEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public DespawnEndEvent()
            : base(EEventType.DespawnEnd)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public Actor Target { get; set; }
        public ActorAnimator.DespawnType DespawnType { get; set; }
        /// <summary>
        /// Falls back to string.Empty when DespawnType is null, so handlers can compare IDs without
        /// a null check.
        /// </summary>
        public string DespawnID
        {
            get
            {
                return DespawnType != null ? DespawnType.ID : string.Empty;
            }
        }
        #endregion
    }
}
