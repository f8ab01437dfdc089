/*
 * Plays the Jawlath's attack sound. While the component is enabled, it listens for AttackStart at
 * Condition priority and starts AttackEmitter when the attacking weapon belongs to this manager's
 * actor.
 */
using FMODUnity;

namespace Pankapu
{
    public class JawlathSoundManager : EnemySoundManager<Jawlath>
    {
        public StudioEventEmitter AttackEmitter;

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

        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent attackStartEvent = (AttackStartEvent)args.Event;
            // The dispatcher is shared, so the owner check filters out other actors' attacks.
            if (attackStartEvent.Weapon.Owner == Actor)
            {
                AttackEmitter.Play();
            }
        }
    }
}
