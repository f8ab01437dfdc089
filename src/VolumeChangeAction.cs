/*
 * Pooled, instant action that emits a single volume-change event for a volume type and value.
 */
using UnityEngine;

namespace Pankapu
{
    public class VolumeChangeAction : PooledAbstractAction
    {
        #region private vars
        /// <summary>
        /// A single event object is owned by each action instance and reused every time start
        /// events are created. It is refreshed with the current VolumeType and Value first.
        /// </summary>
        VolumeChangeEvent m_event = new VolumeChangeEvent();
        #endregion
        #region public properties
        public override EActionType Type { get { return EActionType.VolumeChange; } }
        public PlayerPreferences.EVolumeType VolumeType { get; set; }
        public float Value { get; set; }
        public override bool IsInstant { get { return true; } }
        #endregion

        public override void InitializeVars()
        {
        }

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            m_event.VolumeType = VolumeType;
            m_event.Value = Value;
            StartEvents.Add(m_event);
        }
    }
}
