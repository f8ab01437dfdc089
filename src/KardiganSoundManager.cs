/*
 * Plays the Kardigan's attack and block sounds from dispatcher events, reacting only to events
 * that involve this manager's actor. Handlers are added on enable and removed on disable at
 * Condition priority with matching arguments.
 */
namespace Pankapu
{
    public class KardiganSoundManager : EnemySoundManager<Kardigan>
    {
        public FMODUnity.StudioEventEmitter AttackEmitter;
        public FMODUnity.StudioEventEmitter BlockEmitter;

        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.AttackEmitter = null;
            this.BlockEmitter = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, this.onAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.ProjectileSendBack, EventDispatcher.EPriority.Condition, this.onProjectileSendBackEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, this.onAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.ProjectileSendBack, EventDispatcher.EPriority.Condition, this.onProjectileSendBackEventHandler);
        }

        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = args.Event as AttackStartEvent;

            // Only projectile weapons owned by this actor play the attack sound.
            if(e.Weapon.Owner == this.Actor && e.Weapon.IsProjectile)
                this.AttackEmitter.Play();
        }

        private void onProjectileSendBackEventHandler(PankapuEventArgs args)
        {
            ProjectileSendBackEvent e = args.Event as ProjectileSendBackEvent;

            // The block sound plays when this actor sends a projectile back.
            if (e.SendBackSource == this.Actor)
                this.BlockEmitter.Play();
        }
    }
}
