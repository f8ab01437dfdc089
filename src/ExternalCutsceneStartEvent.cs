/*
 * Starts an external cutscene named by Scene, a plain string no code here validates, so empty or
 * null values pass through.
 */
namespace Pankapu
{
    public class ExternalCutsceneStartEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public ExternalCutsceneStartEvent()
            : base(EEventType.ExternalCutsceneStart)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public string Scene { get; set; }
        #endregion
    }
}
