/*
 * Plays the attack sounds of a ZoldateBoots actor from dispatcher events at the Condition
 * priority, added in OnEnable and removed in OnDisable. Each handler compares the event's weapon
 * with the actor's two weapons. The melee weapon drives MeleeAttackEmitter and the stunning weapon
 * drives StunningAttackEmitter; each emitter starts on attack start and stops on attack end.
 */
using UnityEngine;
using Pankapu;

namespace Pankapu
{
    public class ZoldateBootsSoundManager : EnemySoundManager<ZoldateBoots>
    {
        public FMODUnity.StudioEventEmitter MeleeAttackEmitter;
        public FMODUnity.StudioEventEmitter StunningAttackEmitter;

        protected override void OnDestroy()
        {
            base.OnDestroy();

            MeleeAttackEmitter = null;
            StunningAttackEmitter = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
        }

		protected override void OnDisable()
        {
			base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
        }

        #region Handlers

        void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = args.Event as AttackStartEvent;
            // Matches the weapon object itself, not its owner, so weapons of other actors, or any
            // third weapon, play nothing.
            if (e.Weapon == Actor.MeleeWeapon)
            {
                MeleeAttackEmitter.Play();
            }
            else if (e.Weapon == Actor.StunningWeapon)
            {
                StunningAttackEmitter.Play();
            }
        }

        void onAttackEndEventHandler(PankapuEventArgs args)
        {
            AttackEndEvent e = args.Event as AttackEndEvent;
            // Start and end pick the emitter by the same rule, so each sound is stopped by the
            // same weapon that started it.
            if (e.Weapon == Actor.MeleeWeapon)
            {
                MeleeAttackEmitter.Stop();
            }
            else if (e.Weapon == Actor.StunningWeapon)
            {
                StunningAttackEmitter.Stop();
            }
        }

        #endregion
    }
}
