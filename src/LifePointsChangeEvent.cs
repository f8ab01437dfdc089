namespace Pankapu
{
    /// <summary>
    /// Change of the life points of Target. Resistance and invulnerability may reduce it
    /// unless a handler forbids them.
    /// </summary>
    public class LifePointsChangeEvent : AbstractFeatureChangeEvent
    {
        #region Constructors    //==================================

        public LifePointsChangeEvent()
            : base(EEventType.LifePointsChange)
        {
            AllowResistance = true;
            AllowInvulnerability = true;
        }
        #endregion
        #region Methods : public    //===================================

        /// <summary>
        /// Resistance and invulnerability are allowed again on each dispatch of a reused event.
        /// </summary>
        public override void InitializeExecutionVars()
        {
            base.InitializeExecutionVars();
            AllowResistance = true;
            AllowInvulnerability = true;
            InvulnerabilityApplied = false;
        }
        #endregion
        #region Definition - event specific properties     //==========================

        public bool AllowResistance { get; set; }
        public bool AllowInvulnerability { get; set; }
        public bool InvulnerabilityApplied { get; set; }
        #endregion
    }
}
