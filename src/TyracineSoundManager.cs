/*
 * Plays FMOD sounds for the Tyracine boss by listening to its controller, its animator and the
 * global event dispatcher. A spit clip starting plays the spit sound, entering Dizzy or Bump plays
 * the stunned or bump sound, a despawn of the boss plays both death sounds, and a weapon hit on
 * the boss plays either the blocked or the normal hit sound. Subscriptions are added in OnEnable
 * and removed with the same arguments in OnDisable.
 */
using FMODUnity;
using UnityEngine;

namespace Pankapu
{
    public class TyracineSoundManager : MonoBehaviour
    {
        public TyracineActor Tyracine;
        public TyracineController TyracineController;
        public StudioEventEmitter HitEmitter;
        public StudioEventEmitter HitBlockedEmitter;
        public StudioEventEmitter StunnedEmitter;
        public StudioEventEmitter BumpEmitter;
        public StudioEventEmitter SpitGelathEmitter;
        public StudioEventEmitter DeathEmitter;
        public StudioEventEmitter BossDeathEmitter;

        private void OnDestroy()
        {
            Tyracine = null;
            TyracineController = null;
            HitEmitter = null;
            HitBlockedEmitter = null;
            StunnedEmitter = null;
            BumpEmitter = null;
            SpitGelathEmitter = null;
            DeathEmitter = null;
            BossDeathEmitter = null;
        }

        private void OnEnable()
        {
            TyracineController.CurrentStepChanged += TyracineController_CurrentStepChanged;
            TyracineController.Animator.AnimationStart += onAnimationStartedEventHandler;
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, onWeaponHitEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
        }

        private void OnDisable()
        {
            TyracineController.CurrentStepChanged -= TyracineController_CurrentStepChanged;
            TyracineController.Animator.AnimationStart -= onAnimationStartedEventHandler;
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, onWeaponHitEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
        }

        private void onAnimationStartedEventHandler(Spine.TrackEntry trackEntry)
        {
            // The prefix matches all three spit clips.
            if (trackEntry.Animation.Name.StartsWith("OK_Spit_gelaths_"))
                SpitGelathEmitter.Play();
        }

        private void TyracineController_CurrentStepChanged(object sender, System.EventArgs e)
        {
            // Only Dizzy and Bump have sounds; Idle and Startup changes play nothing.
            if (TyracineController.CurrentStep == TyracineController.EStep.Dizzy)
                StunnedEmitter.Play();

            if (TyracineController.CurrentStep == TyracineController.EStep.Bump)
                BumpEmitter.Play();
        }

        private void onDespawnStartEventHandler(PankapuEventArgs args)
        {
            var despawnStartEvent = args.Event as DespawnStartEvent;

            // Any despawn start aimed at the boss plays both death sounds, whatever its despawn
            // ID.
            if (despawnStartEvent.Target == Tyracine)
            {
                DeathEmitter.Play();
                BossDeathEmitter.Play();
            }
        }

        private void onWeaponHitEventHandler(PankapuEventArgs args)
        {
            var weaponHitEvent = args.Event as WeaponHitEvent;

            if (weaponHitEvent.Target == Tyracine)
            {
                // IsBlocked is the flag that handlers such as the controller's invulnerability
                // check set on the same event.
                if (weaponHitEvent.IsBlocked)
                    HitBlockedEmitter.Play();
                else
                    HitEmitter.Play();
            }
        }
    }
}
