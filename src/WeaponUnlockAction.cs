/*
 * Instant action that emits a weapon-unlock event naming an aegis and a weapon ID. A new event is
 * built each time start events are created.
 */
using UnityEngine;

namespace Pankapu
{
    public class WeaponUnlockAction : AbstractAction
    {
        #region public properties
        public override EActionType Type { get { return EActionType.WeaponUnlock; } }
        public EAegisType Aegis { get; set; }
        public EWeaponID WeaponID { get; set; }
        public override bool IsInstant { get { return true; } }
        #endregion

        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            WeaponUnlockEvent unlockEvent = new WeaponUnlockEvent();
            unlockEvent.Aegis = this.Aegis;
            unlockEvent.WeaponID = this.WeaponID;
            StartEvents.Add(unlockEvent);
        }
    }
}
