/*
 * Plays lava fish sounds in response to dispatcher events. The attack emitter plays only for
 * projectile weapons owned by this fish. The splash emitter plays both when the fish starts
 * spawning and when it starts a lava despawn. The spawn and despawn handlers override base
 * handlers and call them first. OnEnable registers the AttackStart and SpawnStart handlers and
 * OnDisable removes them.
 */
using UnityEngine;
using FMODUnity;

namespace Pankapu
{
    public class LavaFishSoundManager : EnemySoundManager<LavaFish>
    {
        public StudioEventEmitter AttackEmitter;
        public StudioEventEmitter SplashEmitter;

        protected override void OnDestroy()
        {
            base.OnDestroy();

            AttackEmitter = null;
            SplashEmitter = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, new PankapuEventHandler(onAttackStartEventHandler));
            EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Condition, new PankapuEventHandler(onSpawnStartEventHandler));
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, new PankapuEventHandler(onAttackStartEventHandler));
            EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Condition, new PankapuEventHandler(onSpawnStartEventHandler));
        }

        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            var attackStartEvent = args.Event as AttackStartEvent;

            // Non-projectile attacks by this fish make no sound here.
            if (attackStartEvent.Weapon.Owner == Actor && attackStartEvent.Weapon.IsProjectile)
                AttackEmitter.Play();
        }

        protected override void onSpawnStartEventHandler(PankapuEventArgs args)
        {
            base.onSpawnStartEventHandler(args);

            var spawnStartEvent = args.Event as SpawnStartEvent;

            // Every spawn of this fish comes out of the lava, so the splash always plays.
            if (spawnStartEvent.Target == Actor)
                SplashEmitter.Play();
        }

        protected override void onDespawnStartEventHandler(PankapuEventArgs args)
        {
            base.onDespawnStartEventHandler(args);

            var despawnStartEvent = args.Event as DespawnStartEvent;

            // Only a dive back into the lava splashes; a death despawn does not.
            if (despawnStartEvent.Target == Actor && despawnStartEvent.DespawnID == LavaFish.LAVA_DESPAWN_ID)
                SplashEmitter.Play();
        }
    }
}
