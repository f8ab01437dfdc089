/*
 * Ends an external cutscene identified by the Scene string; ExternalCutsceneStartEvent carries the
 * same single property.
 */
namespace Pankapu
{
    public class ExternalCutsceneEndEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public ExternalCutsceneEndEvent()
            : base(EEventType.ExternalCutsceneEnd)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public string Scene { get; set; }
        #endregion

    }
}
