/*
 * Plays the Gelaflor's sounds from dispatcher events filtered on its own Actor. An attack sound
 * plays when one of its non-projectile weapons starts an attack, and a move sound plays at
 * movement start. A smoke sound starts at spawn start and stops at despawn start. The attack and
 * movement handlers follow OnEnable and OnDisable, while the spawn and despawn handlers are base
 * overrides that call the base first.
 */
using UnityEngine;
using FMODUnity;

namespace Pankapu
{
    public class GelaflorSoundManager : EnemySoundManager<Gelaflor>
    {
        public StudioEventEmitter AttackEmitter;
        public StudioEventEmitter MoveEmitter;
        public StudioEventEmitter SmokeEmitter;

        protected override void OnDestroy()
        {
            base.OnDestroy();
            AttackEmitter = null;
            MoveEmitter = null;
            SmokeEmitter = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Condition, onMovementStartEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Condition, onMovementStartEventHandler);
        }

        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = args.Event as AttackStartEvent;
            // The owner is checked first, and then projectile weapons are skipped for this sound.
            if (e.Weapon.Owner == Actor)
            {
                if (!e.Weapon.IsProjectile)
                {
                    AttackEmitter.Play();
                }
            }
        }

        private void onMovementStartEventHandler(PankapuEventArgs args)
        {
            MovementStartEvent e = args.Event as MovementStartEvent;
            if (e.Target == Actor)
            {
                MoveEmitter.Play();
            }
        }

        protected override void onSpawnStartEventHandler(PankapuEventArgs args)
        {
            base.onSpawnStartEventHandler(args);
            SpawnStartEvent e = args.Event as SpawnStartEvent;
            if (e.Target == Actor)
            {
                SmokeEmitter.Play();
            }
        }

        protected override void onDespawnStartEventHandler(PankapuEventArgs args)
        {
            base.onDespawnStartEventHandler(args);
            DespawnStartEvent e = args.Event as DespawnStartEvent;
            if (e.Target == Actor)
            {
                // Stops the smoke sound started in onSpawnStartEventHandler as soon as despawn
                // begins.
                SmokeEmitter.Stop();
            }
        }
    }
}
