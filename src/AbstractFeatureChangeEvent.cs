namespace Pankapu
{
    using UnityEngine;

    /// <summary>
    /// Change of a feature value (life, action, damage or resistance points) of Target. Handlers
    /// adjust Modifier, which starts from BaseModifier clamped to MinimumModifier and
    /// MaximumModifier on each dispatch; the feature then fills OldValue and NewValue.
    /// </summary>
    public abstract class AbstractFeatureChangeEvent : AbstractEvent
    {
        #region Constructors    //==================================

        protected AbstractFeatureChangeEvent(EEventType type)
            : base(type)
        {
            MinimumModifier = int.MinValue;
            MaximumModifier = int.MaxValue;
        }
        #endregion
        #region Methods : public    //===================================

        public override void InitializeExecutionVars()
        {
            base.InitializeExecutionVars();
            Modifier = clamp(BaseModifier);
        }

        /// <summary>
        /// Adds value to the current Modifier; the bounds only bound BaseModifier.
        /// </summary>
        public void Modify(float value)
        {
            Modifier += value;
        }
        #endregion
        #region Methods : private    //===================================

        private float clamp(float value)
        {
            return Mathf.Clamp(value, MinimumModifier, MaximumModifier);
        }
        #endregion
        #region Private variables    //==========================

        private float m_baseModifier;
        #endregion
        #region Definition - event specific properties     //==========================

        public IGameElement Target { get; set; }
        public Collider2D TargetCollider { get; set; }
        public IGameElement Source { get; set; }
        public EAegisType SourceAegis { get; set; }
        public AbstractWeapon Weapon { get; set; }
        public int AttackID { get; set; }
        public int Combo { get; set; }
        public EOperationType Operation { get; set; }
        public EFeatureChangeReason Reason { get; set; }
        public bool CauseDizziness { get; set; }
        public bool TextOverlayPositionSetted { get; set; }
        public Vector2 TextOverlayPosition { get; set; }
        public int StealGain { get; set; }
        /// <summary>
        /// Setting it also resets Modifier, since a stop event is thrown without being
        /// initialized again.
        /// </summary>
        public float BaseModifier
        {
            get { return m_baseModifier; }
            set
            {
                m_baseModifier = value;
                Modifier = clamp(value);
            }
        }
        public float Modifier { get; set; }
        public int MinimumModifier { get; set; }
        public int MaximumModifier { get; set; }
        public int OldValue { get; set; }
        public int NewValue { get; set; }
        #endregion
    }
}
