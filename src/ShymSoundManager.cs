/*
 * Plays the Shym's appear, disappear and attack sounds from the shared spawn, despawn and
 * attack-start events, filtering each to this actor.
 */
using UnityEngine;

namespace Pankapu
{
    public class ShymSoundManager : EnemySoundManager<Shym>
    {
        public FMODUnity.StudioEventEmitter AppearEmitter;
        public FMODUnity.StudioEventEmitter DisappearEmitter;
        public FMODUnity.StudioEventEmitter AttackEmitter;

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            AppearEmitter = null;
            DisappearEmitter = null;
            AttackEmitter = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // The attack-start handler follows the component's enable state, so a disabled manager
            // plays no attack sound.
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart,EventDispatcher.EPriority.Condition,onAttackStartEventHandler);
        }
        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart,EventDispatcher.EPriority.Condition,onAttackStartEventHandler);
        }

        protected override void onSpawnStartEventHandler(PankapuEventArgs args)
        {
            base.onSpawnStartEventHandler (args);

            SpawnStartEvent e = (SpawnStartEvent)args.Event;
            // Only the rise from the ground plays the appear sound; other spawn IDs stay silent
            // here.
            if(e.Target == Actor && e.SpawnID == ShymAnimator.SPAWN_FROM_GROUND_ID)
            {
                AppearEmitter.Play();
            }
        }
        protected override void onDespawnStartEventHandler (PankapuEventArgs args)
        {
            base.onDespawnStartEventHandler (args);

            DespawnStartEvent e = (DespawnStartEvent)args.Event;
            // Only sinking into the ground plays the disappear sound, so a death despawn does not.
            if(e.Target == Actor && e.DespawnID == ShymAnimator.DESPAWN_TO_GROUND_ID)
            {
                DisappearEmitter.Play();
            }
        }

        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = (AttackStartEvent)args.Event;
            // Matching on the weapon's owner lets any weapon this actor owns play the attack
            // sound, not just its main one.
            if(e.Weapon.Owner == Actor)
            {
                AttackEmitter.Play();
            }
        }
    }
}
