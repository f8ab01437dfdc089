/*
 * Plays FMOD Studio emitters in response to dispatcher events. They cover the Ardour player's bow
 * shots, charge, charged-shot explosion, dodge, dizziness and Suwata mine throws. Dispatcher
 * handlers are registered in OnEnable and removed in OnDisable. The Spine animation-event handler
 * is attached right away, or, when the skeleton has no animation state yet, once its StateCreated
 * callback fires.
 */
using FMODUnity;
using UnityEngine;
using Spine.Unity;

namespace Pankapu
{
    public class ArdourSoundManager : MonoBehaviour
    {
        //-------------------------------------------------------------------//

        public Player Player = null;

        public SkeletonAnimation Skeleton = null;

        [Header("Weapon")]
        public StudioEventEmitter BowArrowEmitter = null;
        public StudioEventEmitter ChargeEmitter = null;
        public StudioEventEmitter ChargeExploEmitter = null;

        [Header("Misc")]
        public StudioEventEmitter DodgeEmitter = null;
        public StudioEventEmitter HurtEmitter = null;

        [Header("Suwata")]
        public StudioEventEmitter SuwataThrowMineEmitter = null;

        //-------------------------------------------------------------------//

        void OnDestroy()
        {
            Player = null;
            Skeleton = null;
            BowArrowEmitter = null;
            ChargeEmitter = null;
            ChargeExploEmitter = null;
            DodgeEmitter = null;
            HurtEmitter = null;
            SuwataThrowMineEmitter = null;
        }

        //-------------------------------------------------------------------//

        void OnEnable()
        {
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Condition, onAttackPreparationStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Condition, onAttackPreparationEndEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Condition, onDodgeStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Condition, onDizzinnessStartEventHandler);

            // The skeleton's animation state may not exist yet when this component is enabled. In
            // that case the handler is attached from StateCreated instead.
            if (Skeleton.state != null)
            {
                AddSkeletonEventHandler();
            }
            else
            {
                Skeleton.StateCreated += OnSkeletonStateCreatedEventHandler;
            }
        }
        void OnDisable()
        {
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Condition, onAttackPreparationStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Condition, onAttackPreparationEndEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Condition, onDodgeStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Condition, onDizzinnessStartEventHandler);

            Skeleton.state.Event -= OnSkeletonAnimationEvent;
        }

        //-------------------------------------------------------------------//

        void AddSkeletonEventHandler()
        {
            Skeleton.state.Event += OnSkeletonAnimationEvent;
        }
        void OnSkeletonStateCreatedEventHandler(object sender, System.EventArgs e)
        {
            // Unsubscribes first, so this callback attaches the animation handler only once.
            Skeleton.StateCreated -= OnSkeletonStateCreatedEventHandler;
            AddSkeletonEventHandler();
        }
        void OnSkeletonAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e)
        {
            if (e.Data.Name == "footSoundFX")
            {
            }
        }


        //-------------------------------------------------------------------//
        #region Event Handler

        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent attackStartEvent = args.Event as AttackStartEvent;

            // The bow sound follows whatever sits in the base, air base and special air slots of
            // Player's current aegis, so nebula swaps of those slots are picked up.
            if (attackStartEvent.Weapon == Player.CurrentAegis.BaseWeapon
                || attackStartEvent.Weapon == Player.CurrentAegis.BaseAirWeapon
                || attackStartEvent.Weapon == Player.CurrentAegis.SpecialAirWeapon)
            {
                BowArrowEmitter.Play();
            }
            // These two checks are independent of the first and match by weapon ID alone, so more
            // than one emitter can play for a single attack.
            if (attackStartEvent.Weapon.WeaponID == EWeaponID.ArdourSuwataProximityMineThrower)
            {
                SuwataThrowMineEmitter.Play();
            }
            if (attackStartEvent.Weapon.WeaponID == EWeaponID.ArdourChargedBow)
            {
                ChargeExploEmitter.Play();
            }
        }
        private void onAttackPreparationStartEventHandler(PankapuEventArgs args)
        {
            AttackPreparationStartEvent startEvent = args.Event as AttackPreparationStartEvent;
            if (startEvent.Weapon.Owner == Player)
            {
                // Started here and stopped by the preparation-end handler, so the charge sound
                // lasts for the whole preparation.
                ChargeEmitter.Play();
            }
        }
        private void onAttackPreparationEndEventHandler(PankapuEventArgs args)
        {
            AttackPreparationEndEvent startEvent = args.Event as AttackPreparationEndEvent;
            if (startEvent.Weapon.Owner == Player)
            {
                ChargeEmitter.Stop();
            }
        }
        private void onDodgeStartEventHandler(PankapuEventArgs args)
        {
            DodgeStartEvent dashStartEvent = args.Event as DodgeStartEvent;
            // The dodge and dizziness handlers ignore events whose actor is not Player.
            if (dashStartEvent.Actor == Player)
            {
                DodgeEmitter.Play();
            }
        }
        private void onDizzinnessStartEventHandler(PankapuEventArgs args)
        {
            DizzinnessStartEvent dizzinessStartEvent = args.Event as DizzinnessStartEvent;
            if (dizzinessStartEvent.Actor == Player)
            {
                HurtEmitter.Play();
            }
        }

        #endregion
    }
}
