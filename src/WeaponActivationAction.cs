/*
 * Timed action that brackets a weapon's active period. Starting emits an activation event for
 * Target, and stopping emits a deactivation event for the same weapon.
 */
using UnityEngine;

namespace Pankapu
{
    public class WeaponActivationAction : TimedAction
    {
        #region public properties
        public override EActionType Type { get { return EActionType.WeaponActivation; } }
        public AbstractWeapon Target { get; set; }
        public override bool IsInstant { get { return false; } }
        #endregion

        #region Public Methods
        /// <summary>
        /// Clears only Target. Both events read it when they are built, so it must be assigned
        /// before the action starts and left unchanged until it stops.
        /// </summary>
        public override void InitializeVars()
        {
            this.Target = null;
        }
        #endregion

        #region Protected Methods
        protected override void CreateStartEvents()
        {
            base.CreateStartEvents();
            WeaponActivationEvent activationEvt = new WeaponActivationEvent();
            activationEvt.Weapon = Target;
            this.StartEvents.Add(activationEvt);
        }

        protected override void CreateStopEvents()
        {
            base.CreateStopEvents();
            WeaponDesactivationEvent active = new WeaponDesactivationEvent();
            active.Weapon = Target;
            this.StopEvents.Add(active);
        }
        #endregion
    }
}
