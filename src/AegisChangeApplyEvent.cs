/*
 * Carries the Actor taking a new aegis, its previous and new EAegisType and whether an attack was
 * being prepared.
 */
namespace Pankapu
{
    /// <summary>
    /// Occurs when an actor is going to take a new aegis.
    /// </summary>
	public class AegisChangeApplyEvent : AbstractEvent
    {
        #region Methods : pubic     //==============================

        /// <summary>
        /// Clears WasPreparingAttack before each execution, so a value left by an earlier run never
        /// leaks in; Target and both aegis types keep what the sender set.
        /// </summary>
        public override void InitializeExecutionVars()
        {
            base.InitializeExecutionVars();
            WasPreparingAttack = false;
        }
        #endregion
        #region Definition - event specific properties     //======================
        
        public Actor Target { get; set; }
        public bool WasPreparingAttack { get; set; }
        public EAegisType PreviousAegisType { get; set; }
        public EAegisType AegisType { get; set; }
        #endregion

        #region Constructors    //====================================

        public AegisChangeApplyEvent()
            : base(EEventType.AegisChangeApply)
        { }
        #endregion
    }
}
