/*
 * Plays the Shmup's attack sound. While enabled it listens for AttackStart at condition priority
 * and plays AttackEmitter when the attacking weapon belongs to this actor and is not a projectile.
 */
using FMODUnity;
using UnityEngine;

namespace Pankapu
{
    public class ShmupSoundManager
        : EnemySoundManager<Shmup>
    {
        #region Editor Members

        public StudioEventEmitter AttackEmitter;
        
        #endregion

        #region Methods
        
        protected override void OnDestroy()
        {
            base.OnDestroy();

            AttackEmitter = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
        }
        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
        }
        
        #endregion

        #region Event Handlers

        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent evt = args.Event as AttackStartEvent;

            // A weapon flagged IsProjectile is skipped even when this actor owns it.
            if (evt.Weapon.Owner == Actor && !evt.Weapon.IsProjectile)
            {
                AttackEmitter.Play();
            }
        }
        #endregion        
    }
}
