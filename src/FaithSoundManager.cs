/*
 * Plays the Faith aegis sounds from gameplay events. While enabled, it subscribes six handlers to
 * the global EventDispatcher at Condition priority and removes the same ones on disable. Each
 * handler casts the event, matches it against the Aegis's weapons or its Owner, and starts or
 * stops one FMOD emitter. The charge sound follows the charged special weapon, attack sounds are
 * split between base and special weapons, the hurt sound marks damage to the owner, and the
 * teleport sounds are keyed by spawn and despawn ids.
 */
using UnityEngine;
using FMODUnity;

namespace Pankapu
{
    public class FaithSoundManager : MonoBehaviour
    {
        #region [Variables]
        public FaithAegis Aegis;

        /// <summary>
        /// Assigned in the inspector; each handler plays or stops only its own emitter.
        /// </summary>
        public StudioEventEmitter ChargeEmitter;
        public StudioEventEmitter BaseWeaponEmitter;
        public StudioEventEmitter SpecialWeaponEmitter;

        public StudioEventEmitter TeleportInEmitter;
        public StudioEventEmitter TeleportOutEmitter;

        public StudioEventEmitter HurtEmitter;
        #endregion

        private void OnDestroy()
        {
            Aegis = null;
            ChargeEmitter = null;
            BaseWeaponEmitter = null;
            SpecialWeaponEmitter = null;
            TeleportInEmitter = null;
            TeleportOutEmitter = null;
            HurtEmitter = null;
        }

        private void OnEnable()
        {
            // Every add here pairs with a remove in OnDisable using the same event type, priority
            // and delegate.
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Condition, onAttackPreparationStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Condition, onAttackPreparationEndEventHandler);

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);

            EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, onLifePointsChangeEventHandler);

            EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Condition, onSpawnStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
        }

        private void OnDisable()
        {
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Condition, onAttackPreparationStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Condition, onAttackPreparationEndEventHandler);

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);

            EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, onLifePointsChangeEventHandler);

            EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Condition, onSpawnStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
        }

        private void onAttackPreparationStartEventHandler(PankapuEventArgs args)
        {
            AttackPreparationStartEvent le = args.Event as AttackPreparationStartEvent;
            // Only the charged special weapon affects this emitter: preparation start plays it and
            // preparation end stops it.
            if (le.Weapon == Aegis.ChargedSpecialWeapon)
                ChargeEmitter.Play();
        }

        private void onAttackPreparationEndEventHandler(PankapuEventArgs args)
        {
            AttackPreparationEndEvent le = args.Event as AttackPreparationEndEvent;
            if (le.Weapon == Aegis.ChargedSpecialWeapon)
                ChargeEmitter.Stop();
        }

        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent le = args.Event as AttackStartEvent;
            // Ground and air variants share one sound per weapon kind; weapons matching neither
            // pair play nothing.
            if (le.Weapon == Aegis.BaseWeapon || le.Weapon == Aegis.BaseAirWeapon)
                BaseWeaponEmitter.Play();
            else if (le.Weapon == Aegis.SpecialWeapon || le.Weapon == Aegis.SpecialAirWeapon)
                SpecialWeaponEmitter.Play();
        }

        private void onLifePointsChangeEventHandler(PankapuEventArgs args)
        {
            LifePointsChangeEvent le = args.Event as LifePointsChangeEvent;
            // Only losses play the hurt sound: a modifier of -2 plays it, while 0 or +2 does not.
            if (Aegis.Owner.Equals(le.Target) && le.Modifier < 0)
                HurtEmitter.Play();
        }

        private void onSpawnStartEventHandler(PankapuEventArgs args)
        {
            SpawnStartEvent le = args.Event as SpawnStartEvent;
            if (le.Target == Aegis.Owner)
            {
                // Owner spawns with any other id stay silent; the string comparison is exact and
                // case-sensitive.
                if (le.SpawnID == "ItopiaTeleport")
                    TeleportInEmitter.Play();
            }
        }

        private void onDespawnStartEventHandler(PankapuEventArgs args)
        {
            DespawnStartEvent le = args.Event as DespawnStartEvent;
            if (le.Target == Aegis.Owner)
            {
                // Only the owner's despawn with this exact id plays the teleport-out sound.
                if (le.DespawnID == "TeleportToLure")
                    TeleportOutEmitter.Play();
            }
        }
    }
}
