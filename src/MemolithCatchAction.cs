/*
 * Pooled instant action announcing that a memolith was caught. On each start it copies the
 * Memolith property into one reused MemolithCatchEvent.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Pankapu
{
    public class MemolithCatchAction : PooledAbstractAction
    {
        MemolithCatchEvent m_event = new MemolithCatchEvent();

        public override EActionType Type { get { return EActionType.MemolithCatch; } }

        public override bool IsInstant { get { return true; } }

        #region Attributes
        public MemolithData Memolith { get; set; }
        #endregion

        /// <summary>
        /// Clears the memolith so a pooled instance does not resend the previous one.
        /// </summary>
        public override void InitializeVars()
        {
            Memolith = null;
        }

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            m_event.Memolith = Memolith;
            StartEvents.Add(m_event);
        }
    }
}
