/*
 * A homing arrow variant. Whenever this arrow deals damage, it takes a
 * VulnerabilityToBraveryAction from the pool, aims it at the hit actor with the factor and
 * duration the bow copied in, and starts it. The hit handler is registered only while the object
 * is enabled.
 */
using UnityEngine;

namespace Pankapu
{
    public class ArdourChargedBowInyanProjectile : ArdourChargedBowProjectile
    {
        /// <summary>
        /// Set by ArdourChargedBowInyan.InitializeProjectile for each thrown arrow.
        /// </summary>
        public float InyanVulnerabilityToBraveryDamagesFactor { get; set; }
        public float InyanVulnerabilityToBraveryDuration { get; set; }

        #region Projectile Behavior

        protected override void OnEnable()
        {
            base.OnEnable();
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, onWeaponHitEventHandler);
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, onWeaponHitEventHandler);
        }

        void onWeaponHitEventHandler(PankapuEventArgs args)
        {
            var weaponHitEvent = (args.Event as WeaponHitEvent);
            // Hits by other weapons are ignored, and only Damage hits start the action.
            if (weaponHitEvent.Weapon == this)
            {
                if (weaponHitEvent.WeaponHitType == WeaponHitEvent.EWeaponHitType.Damage)
                {
                    var vulnerabilityToBraveryAction = ActionPool<VulnerabilityToBraveryAction>.GetAction();
                    // The as cast yields null when the hit target is not an Actor.
                    vulnerabilityToBraveryAction.Target = weaponHitEvent.Target as Actor;
                    vulnerabilityToBraveryAction.DamagesFactor = InyanVulnerabilityToBraveryDamagesFactor;
                    vulnerabilityToBraveryAction.Duration = InyanVulnerabilityToBraveryDuration;
                    vulnerabilityToBraveryAction.Start();
                }
            }
        }

        #endregion
    }
}
