namespace Pankapu
{
    /// <summary>
    /// The bool game variable Variable is set to Value.
    /// </summary>
    public class GameDataVarSetBoolEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public GameDataVarSetBoolEvent()
            : base(EEventType.GameDataVarSetBool)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public string Variable { get; set; }
        public bool Value { get; set; }
        #endregion
    }
}
