/*
 * A crystal that cannot be hurt by weapons. While enabled it listens for weapon-hit events at
 * modifier priority, marks any hit aimed at itself as blocked and plays a blocked sound. Its Hit
 * override is empty, so it shows no damage reaction.
 */
using UnityEngine;

namespace Pankapu
{
    public class LushForestOhitiCrystal : HitableObstacle
    {
        public FMODUnity.StudioEventEmitter HitBlockedEventEmitter;

        protected override void OnDestroy()
        {
            base.OnDestroy();
            HitBlockedEventEmitter = null;
        }
        protected override void OnEnable()
        {
            base.OnEnable();

            //Add specific IsBlocked behaviour

            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, OnWeaponHitEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, OnWeaponHitEventHandler);
        }

        private void OnWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent eventObject = args.Event as WeaponHitEvent;
            // The dispatcher sends every weapon hit to this handler, so only events targeting this
            // crystal are changed.
            if (eventObject.Target == this)
            {
                eventObject.IsBlocked = true;
                HitBlockedEventEmitter.Play();
            }
        }

        /// <summary>
        /// Deliberately does nothing, overriding the base reaction.
        /// </summary>
        protected override void Hit(WeaponHitEvent e)
        {

        }
    }
}
