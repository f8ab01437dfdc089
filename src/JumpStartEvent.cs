/*
 * Event data tagged EEventType.JumpStart, with the jumping actor, its height options, the parabola
 * a JumpActorBehaviour follows, and the wall jump details.
 */
namespace Pankapu
{
    using UnityEngine;

    /// <summary>
    /// Target starts a jump.
    /// </summary>
    public class JumpStartEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public JumpStartEvent()
            : base(EEventType.JumpStart)
        {}
        #endregion
        #region Methods : public    //===================================

        /// <summary>
        /// The wall jump flags are set by handlers, so they are cleared on each dispatch.
        /// </summary>
        public override void InitializeExecutionVars()
        {
            base.InitializeExecutionVars();
            // FromWallJumpDirection is not reset here, so it keeps its last value between
            // dispatches.
            AirJump = false;
            FromWallJump = false;
        }
        #endregion
        #region Definition - event specific properties     //==========================

        public Actor Target { get; set; }
        public bool ForceHoldJump { get; set; }
        public bool OverrideJumpHeight { get; set; }
        public float JumpHeight { get; set; }
        /// <summary>
        /// JumpActorBehaviour reads this as the top's offset from the actor: y 5 with Gravity -20
        /// gives 0.71 s to the top and a start speed of 14.1.
        /// </summary>
        public Vector2 ParabolaTopPosition { get; set; }
        public float ParabolaTargetDisplacement { get; set; }
        public bool AirJump { get; set; }
        public bool FromWallJump { get; set; }
        public WallJumpZone.EWallDirection FromWallJumpDirection { get; set; }
        #endregion
    }
}
