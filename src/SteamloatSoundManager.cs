/*
 * Adds a blocked-hit sound to the shared enemy sound handling: after the base handler runs, a
 * weapon hit on this Steamloat that is marked blocked plays HitBlockedEmitter.
 */
using FMODUnity;
using UnityEngine;

namespace Pankapu
{
    public class SteamloatSoundManager
        : EnemySoundManager<Steamloat>
    {
        #region Editor Members

        public StudioEventEmitter HitBlockedEmitter;
        
        #endregion

        #region Methods
        
        protected override void OnDestroy()
        {
            base.OnDestroy();

            HitBlockedEmitter = null;
        }

        protected override void onWeapontHitEventHandler(PankapuEventArgs args)
        {
            base.onWeapontHitEventHandler(args);

            WeaponHitEvent evt = args.Event as WeaponHitEvent;
            if (evt.Target == Actor)
            {
                // IsBlocked can be set by Steamloat's own weapon hit handler for hits that are not
                // from a Faith source.
                if(evt.IsBlocked)
                {
                    HitBlockedEmitter.Play();
                }
            }
        }
        
        #endregion
    }
}
