/*
 * Carries the Actor about to change aegis, both EAegisType values, whether an attack was being
 * prepared and whether the change is forced.
 */
namespace Pankapu
{
    /// <summary>
    /// Occurs when a new aegis is taken by an actor. Aegis has not changed yet.
    /// </summary>
	public class AegisChangeStartEvent : AbstractEvent
    {
        #region Methods : pubic     //==============================

        /// <summary>
        /// Resets only WasPreparingAttack to false before each execution; IsForced, Target and both
        /// aegis types are not reset and keep whatever value was last assigned.
        /// </summary>
        public override void InitializeExecutionVars()
        {
            base.InitializeExecutionVars();
            WasPreparingAttack = false;
        }
        #endregion
        #region Definition - event specific properties     //======================
        
        public Actor Target { get; set; }
        public EAegisType PreviousAegisType { get; set; }
        public EAegisType AegisType { get; set; }
        public bool WasPreparingAttack { get; set; }
        public bool IsForced { get; set; }
        #endregion

        #region Constructors    //====================================

        public AegisChangeStartEvent()
            : base(EEventType.AegisChangeStart)
        { }
        #endregion

    }
}
