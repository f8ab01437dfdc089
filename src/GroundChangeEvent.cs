/*
 * Event object for a grounded element changing ground, carrying the target, both grounds, how the
 * change came about and the fall distance; only NewGroundCauseJump is reset per execution.
 */
namespace Pankapu
{
    using UnityEngine;

    /// <summary>
    /// Target leaves PreviousGround for NewGround (null when in the air).
    /// </summary>
    public class GroundChangeEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public GroundChangeEvent()
            : base(EEventType.GroundChange)
        {}
        #endregion
        #region Methods : public    //===================================

        public override void InitializeExecutionVars()
        {
            base.InitializeExecutionVars();
            // Reset after the base reset so a jump flag set during an earlier execution of this
            // event does not carry over.
            NewGroundCauseJump = false;
        }
        #endregion
        #region Definition - event specific properties     //==========================

        public IGroundedGameElement Target { get; set; }
        public GameObject NewGround { get; set; }
        public GameObject PreviousGround { get; set; }
        public bool FromAnotherGround { get; set; }
        public bool FromSpawnFrame { get; set; }
        public bool NewGroundCauseJump { get; set; }
        public float FallDistance { get; set; }
        #endregion
    }
}
