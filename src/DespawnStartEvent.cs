/*
 * Starts a despawn of an Actor with an optional DespawnType, a lookup ID and an InstantDespawn
 * flag; BrambleHeartAnimator compares DespawnID against its death ID.
 */
namespace Pankapu
{
    public class DespawnStartEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public DespawnStartEvent()
            : base(EEventType.DespawnStart)
        {
        }
        #endregion
        #region Definition - event specific properties     //==========================

        public Actor Target { get; set; }
        public ActorAnimator.DespawnType DespawnType { get; set; }
        public string DespawnID
        {
            get
            {
                return DespawnType != null ? DespawnType.ID : string.Empty;
            }
        }
        /// <summary>
        /// True whenever LookupDespawnID differs from string.Empty; a LookupDespawnID left null
        /// also yields true, since null is not equal to the empty string.
        /// </summary>
        public bool NeedDespawnIDLookup
        {
            get
            {
                return LookupDespawnID != string.Empty;
            }
        }
        public string LookupDespawnID { get; set; }
        public bool InstantDespawn { get; set; }
        #endregion
    }
}
