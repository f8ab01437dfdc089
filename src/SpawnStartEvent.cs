namespace Pankapu
{
    using UnityEngine;

    /// <summary>
    /// Target starts spawning at Position.
    /// </summary>
    public class SpawnStartEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public SpawnStartEvent()
            : base(EEventType.SpawnStart)
        {}
        #endregion
        #region Methods : public    //===================================

        /// <summary>
        /// ID of the spawn animation, empty when no spawn type was found.
        /// </summary>
        public string SpawnID
        {
            get
            {
                return SpawnType != null ? SpawnType.ID : string.Empty;
            }
        }
        /// <summary>
        /// A null LookupSpawnID counts as needing a lookup, since only the empty string means none.
        /// </summary>
        public bool NeedSpawnIDLookup
        {
            get
            {
                return LookupSpawnID != string.Empty;
            }
        }
        #endregion
        #region Definition - event specific properties     //==========================

        public GameElement Target { get; set; }
        public Vector3 Position { get; set; }
        public bool InstantSpawn { get; set; }
        public bool WarpToGround { get; set; }
        public bool ResetCameraPosition { get; set; }
        public ActorAnimator.SpawnType SpawnType { get; set; }
        public string LookupSpawnID { get; set; }
        #endregion
    }
}
