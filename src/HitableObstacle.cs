/*
 * Base for Ground subclasses that react to weapon hits: while enabled it subscribes to WeaponHit
 * at Condition priority and hands each event that targets this object to the subclass's Hit, with
 * a shared Collider that subclasses can toggle.
 */
using UnityEngine;
using Pankapu;

namespace Pankapu
{
    public abstract class HitableObstacle : Ground
    {
        #region Members & properties

        public Collider2D Collider;

        protected abstract void Hit(WeaponHitEvent e);
        
        #endregion

        #region ManageableObject

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Collider = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit,
                EventDispatcher.EPriority.Condition, OnWeaponHitEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit,
                EventDispatcher.EPriority.Condition, OnWeaponHitEventHandler);
        }

        #endregion

        #region Event Handling

        private void OnWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent e = args.Event as WeaponHitEvent;
            // Every obstacle receives every WeaponHit event, so this check keeps hits aimed at
            // other objects out of Hit.
            if (e.Target == this)
            {
                Hit(e);
            }
        }

        #endregion
    }
}
