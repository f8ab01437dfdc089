/*
 * Trigger handler that decides what an attacking ActivableWeapon does on contact: activate, or
 * hand a projectile over to be sent back. It first tests for an opponent actor that is in game.
 * For a projectile that allows send-back, a target whose collider returns projectiles, or one
 * blocking with send-back toward this position, turns the contact into a send-back. Otherwise it
 * tests the obstacle layer mask and applies the same send-back test to an actor collider found
 * there. It then either calls Activate(0) or asks the chosen actor to send the projectile back.
 */
using UnityEngine;
using Pankapu.Helper;

namespace Pankapu
{
    public class WeaponActivationCollider : GameElement
    {
        public ActivableWeapon Weapon;
        public bool ActivateOnObstacle;
        public bool ActivateOnActor = true;
        public LayerMask ObstacleCollision;
        
        /// <summary>
        /// Set in Awake only when the weapon reports IsProjectile. Every send-back branch checks
        /// IsProjectile before using it.
        /// </summary>
        private Projectile m_weaponAsProjectile;
        
        protected override void Awake()
        {
            base.Awake();
            
            if (Weapon.IsProjectile)
                m_weaponAsProjectile = Weapon as Projectile;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Weapon = null;
            m_weaponAsProjectile = null;
        }

        ////////////////////////
        // MonoBehaviour Unity//
        ////////////////////////
       
        private void OnTriggerEnter2D(Collider2D collider)
        {
            if (! triggerEnterEnabled)
                return;
            
            Actor target = null;
            ActorCollider targetCollider = null;
            
            // Contacts while the weapon is not attacking are ignored entirely.
            if (Weapon.IsAttacking)
            {
                // actor ?
                bool activate = ActivateOnActor && ColliderUtils.IsAnOpponent(Weapon.Owner, collider, ActorCollider.EType.WeaponHit, out target, out targetCollider) && target.IsInGame;
                
                // sendback on target ?
                Actor sendBackTarget = null;
                // A contact is considered for send-back only after the opponent test succeeded, so
                // targetCollider is filled.
                if (activate && Weapon.IsProjectile && m_weaponAsProjectile.SendBackAllowed)
                {
                    if ((targetCollider.SendBackProjectile && ! targetCollider.Actor.IsFreezing)
                        || (target != null && target.IsBlocking && target.BlockSendBackProjectile && target.CheckBlock(Position)))
                    {
                        activate = false;
                        sendBackTarget = targetCollider.Actor;
                    }
                }
                
                // obsctacle ?
                if (! activate)
                {
                    // Layer test. Example: a collider on layer 8 matches when bit 256 of
                    // ObstacleCollision is set.
                    activate = ActivateOnObstacle && (ObstacleCollision.value & (1 << collider.gameObject.layer)) > 0;
                    
                    // The owner's own colliders are excluded. A disabled projectile lingers for
                    // one second and could otherwise bounce its own thrower's projectiles.
                    if (activate && Weapon.IsProjectile && m_weaponAsProjectile.SendBackAllowed && collider.TryGetActorCollider(out targetCollider) && 
                            // obstacle can be a self-projectile because projectile disable is postpone
                            targetCollider.Actor != Weapon.Owner &&
                            targetCollider.SendBackProjectile && 
                            ! targetCollider.Actor.IsFreezing)
                    {
                        activate = false;
                        sendBackTarget = targetCollider.Actor;
                    }
                }
                
                if (activate)
                {
                    Weapon.Activate(0);
                }
                else if (sendBackTarget)
                {
                    // The projectile goes to the collider's actor with SendBackToSender false, so
                    // it flies horizontally away from that actor.
                    sendBackTarget.SendBackProjectile(m_weaponAsProjectile, false);
                }
            }
        }
    }
}
