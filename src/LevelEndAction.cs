/*
 * Pooled instant action announcing the end of a level. Callers fill its properties: despawn type,
 * next part, entry point, reason, end type, and an optional forced next scene and entry point.
 * Each start copies them all into one reused LevelEndEvent.
 */
using UnityEngine;

namespace Pankapu
{
    public class LevelEndAction : PooledAbstractAction
    {
        LevelEndEvent m_event = new LevelEndEvent();

        public override EActionType Type { get { return EActionType.LevelEnd; } }

        public override bool IsInstant { get { return true; } }

        public EndPoint.EDespawnType DespawnType { get; set; }
        public int NextPart { get; set; }
        public int EntryPoint { get; set; }
        public ELevelEndReason EndReason { get; set; }
        public ELevelEndType EndType { get; set; }
        public bool ForceNextScene { get; set; }
        public string ForceNextSceneName { get; set; }
        public bool ForceNextSceneEntryPoint { get; set; }
        public int ForceNextSceneEntryPointIndex { get; set; }
        /// <summary>
        /// Returns every property to its default so a pooled instance does not keep a previous
        /// caller's values; the default reason is Death and the default forced scene name is empty
        /// rather than null.
        /// </summary>
        public override void InitializeVars()
        {
            DespawnType = EndPoint.EDespawnType.Undefined;
            NextPart = 0;
            EntryPoint = 0;
            EndReason = ELevelEndReason.Death;
            EndType = ELevelEndType.EndLevel;
            ForceNextScene = false;
            ForceNextSceneName = string.Empty;
            ForceNextSceneEntryPoint = false;
            ForceNextSceneEntryPointIndex = 0;

        }

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();

            // The event object is shared across starts of this instance, so its fields are
            // overwritten from the properties each time instead of being built fresh.
            m_event.DespawnType = DespawnType;
            m_event.EndReason = EndReason;
            m_event.EndType = EndType;
            m_event.NextPart = NextPart;
            m_event.EntryPoint = EntryPoint;
            m_event.ForceNextScene = ForceNextScene;
            m_event.ForceNextSceneName = ForceNextSceneName;
            m_event.ForceNextSceneEntryPoint = ForceNextSceneEntryPoint;
            m_event.ForceNextSceneEntryPointIndex = ForceNextSceneEntryPointIndex;
            StartEvents.Add(m_event);
        }
    }
}
