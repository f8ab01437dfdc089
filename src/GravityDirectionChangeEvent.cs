/*
 * Carries a new gravity direction for a grounded element; the constructor fixes the event type,
 * and the sender sets Target and Direction.
 */
namespace Pankapu
{
    using UnityEngine;

    /// <summary>
    /// Target changes its gravity direction.
    /// </summary>
    public class GravityDirectionChangeEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public GravityDirectionChangeEvent()
            : base(EEventType.GravityDirectionChange)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public IGroundedGameElement Target { get; set; }
        /// <summary>
        /// Copied from the action as is, without normalisation.
        /// </summary>
        public Vector2 Direction { get; set; }
        #endregion
    }
}
