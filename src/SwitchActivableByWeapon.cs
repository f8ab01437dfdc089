/*
 * Turns the linked Switch on when a weapon touches this trigger, provided it is a weapon collider
 * of the obstacle-hit type, its weapon ID is listed in Weapons, and its weapon is activated. Stay
 * events also run the check, so a weapon held inside keeps sending on requests, which the Switch
 * cancels unless it allows multiple enables.
 */
using UnityEngine;
using Pankapu.Helper;

namespace Pankapu
{
    /// <summary>
    /// allow the user to set on/off a switch by hitting it with specific weapons
    /// only works if contact with player collider
    /// </summary>
    public class SwitchActivableByWeapon : GameElement
    {
        public Switch Target;
        public EWeaponID[] Weapons;
        public bool KillProjectile = true;

        private void OnTriggerEnter2D(Collider2D collider)
        {
            if (!triggerEnterEnabled)
            {
                return;
            }

            check(collider);
        }

        private void OnTriggerStay2D(Collider2D collider)
        {
            if (!triggerStayEnabled)
            {
                return;
            }

            check(collider);
        }

        private void check(Collider2D collider)
        {
            WeaponCollider weaponCollider;
            if (ColliderUtils.TryGetWeaponCollider(collider, WeaponCollider.EHitType.HitObstacle, out weaponCollider) &&
                System.Array.IndexOf<EWeaponID>(Weapons, weaponCollider.Weapon.WeaponID) != -1 &&
                weaponCollider.Weapon.IsActivated)
            {
                Target.SendStatusChangeAction(true);



                // The projectile is ended only if Target already reads as enabled right after the
                // request.
                if (KillProjectile && weaponCollider.Weapon.IsProjectile && Target.IsEnabled)
                {
                    Projectile pj = weaponCollider.Weapon as Projectile;
                    pj.EndAttack(false);
                }
            }
        }
    }
}
