/*
 * Same payload as CutSceneEndEvent, black-bar flag and targeted-actor map, under
 * EEventType.CutSceneStart; the dictionary is left for the sender to supply.
 */
namespace Pankapu
{
    using System.Collections.Generic;

    public class CutSceneStartEvent : AbstractEvent
    {
        #region Constructors    //==================================

        public CutSceneStartEvent()
            : base(EEventType.CutSceneStart)
        {}
        #endregion
        #region Definition - event specific properties     //==========================

        public bool BlackbarsEnabled { get; set; }
        public Dictionary<Actor, CutSceneAction.TargetedActorInfo> TargetedActors { get; set; }
        #endregion
    }
}
