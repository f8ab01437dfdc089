/*
 * Carries whether black bars are shown and the per-Actor CutSceneAction.TargetedActorInfo map; the
 * dictionary is not created here and stays null until assigned.
 */
namespace Pankapu
{
    using System.Collections.Generic;

    public class CutSceneEndEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public CutSceneEndEvent()
            : base(EEventType.CutSceneEnd)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public bool BlackbarsEnabled { get; set; }
        public Dictionary<Actor, CutSceneAction.TargetedActorInfo> TargetedActors { get; set; }
        #endregion
    }
}
