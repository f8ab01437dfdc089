/*
 * Plays FMOD emitters for a GhostArdour: AttackEmitter when it starts a non-projectile attack of
 * its own, and DodgeEmitter when it starts a dodge. Both handlers sit at Display priority. They
 * are added in OnEnable and removed in OnDisable with the same arguments, so a disabled manager
 * plays nothing.
 */
using FMODUnity;

namespace Pankapu
{
    public class GhostArdourSoundManager : EnemySoundManager<GhostArdour>
    {
        public StudioEventEmitter AttackEmitter;
        public StudioEventEmitter DodgeEmitter;

        protected override void OnDestroy()
        {
            base.OnDestroy();

            AttackEmitter = null;
            DodgeEmitter = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, onAttackStartEventHandler);

            EventDispatcher.Singleton.addEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Display, onDodgeStartEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, onAttackStartEventHandler);

            EventDispatcher.Singleton.removeEventHandler(EEventType.DodgeStart, EventDispatcher.EPriority.Display, onDodgeStartEventHandler);
        }

        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = args.Event as AttackStartEvent;
            // Projectile weapons owned by this actor produce no attack sound here, and neither do
            // attacks by other owners.
            if (e.Weapon.Owner == Actor && !e.Weapon.IsProjectile)
            {
                AttackEmitter.Play();
            }
        }

        private void onDodgeStartEventHandler(PankapuEventArgs args)
        {
            DodgeStartEvent e = args.Event as DodgeStartEvent;

            if (e.Actor == Actor)
            {
                DodgeEmitter.Play();
            }
        }
    }
}
