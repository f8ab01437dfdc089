/*
 * Pooled instant action announcing that a mytholith was caught. Unlike the memolith action, it
 * builds a new MytholithCatchEvent on every start instead of reusing one.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Pankapu
{
    public class MytholithCatchAction : PooledAbstractAction
    {
        public MytholithCatchAction() { }

        public override EActionType Type { get { return EActionType.MytholithCatch; } }

        public override bool IsInstant { get { return true; } }

        #region Attributes
        public MytholithData Mytholith { get; set; }
        #endregion

        /// <summary>
        /// Clears the mytholith so a pooled instance carries none over.
        /// </summary>
        public override void InitializeVars()
        {
            Mytholith = null;
        }

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            MytholithCatchEvent eventStart = new MytholithCatchEvent();
            eventStart.Mytholith = Mytholith;
            StartEvents.Add(eventStart);
        }
    }
}
