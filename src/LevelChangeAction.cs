/*
 * Pooled instant action that adds a LevelChangeEvent with no data to its start events each time it
 * starts; the event is created once per instance.
 */
using UnityEngine;

namespace Pankapu
{
    public class LevelChangeAction : PooledAbstractAction
    {
        LevelChangeEvent m_event = new LevelChangeEvent();

        public override EActionType Type { get { return EActionType.LevelChange; } }

        public override bool IsInstant { get { return true; } }

        /// <summary>
        /// There is nothing to reset, because this action has no settable state.
        /// </summary>
        public override void InitializeVars()
        {

        }

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            StartEvents.Add(m_event);
        }
    }
}
