/*
 * Carries a grounded element's switch to a new gravity circle collider, with the previous
 * collider, transform and Inside flag. The constructor only fixes the event type.
 */
namespace Pankapu
{
    using UnityEngine;

    /// <summary>
    /// Target changes the circle collider that gives its gravity.
    /// </summary>
    public class GravityCircleChangeEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public GravityCircleChangeEvent()
            : base(EEventType.GravityCircleChange)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        /// <summary>
        /// Set by the sender, along with the six properties below.
        /// </summary>
        public IGroundedGameElement Target { get; set; }
        public CircleCollider2D Collider { get; set; }
        public Transform ColliderTransform { get; set; }
        public bool Inside { get; set; }
        /// <summary>
        /// The Previous properties describe the collider being left, matching the new ones above.
        /// </summary>
        public CircleCollider2D PreviousCollider { get; set; }
        public Transform PreviousColliderTransform { get; set; }
        public bool PreviousInside { get; set; }
        #endregion
    }
}
