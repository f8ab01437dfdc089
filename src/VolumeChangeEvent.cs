/*
 * Carries a volume change as an event: the constructor tags it VolumeChange for the base class,
 * and the sender sets VolumeType and Value on it after construction.
 */
namespace Pankapu
{
    /// <summary>
    /// The volume of VolumeType changes to Value.
    /// </summary>
    public class VolumeChangeEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public VolumeChangeEvent()
            : base(EEventType.VolumeChange)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public PlayerPreferences.EVolumeType VolumeType { get; set; }
        public float Value { get; set; }
        #endregion
    }
}
