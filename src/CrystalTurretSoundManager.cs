/*
 * Plays the crystal turret's attack sounds from dispatcher events. The charge sound plays on
 * attack start, and a loop starts on weapon activation and stops on weapon deactivation. Each
 * handler reacts only when the event's weapon belongs to this manager's actor. Handlers are added
 * on enable and removed on disable with matching type and priority.
 */
namespace Pankapu
{
    public class CrystalTurretSoundManager : EnemySoundManager<CrystalTurret>
    {
        /// <summary>
        /// Played once when a weapon of the actor starts an attack.
        /// </summary>
        public FMODUnity.StudioEventEmitter AtkCharge;
        /// <summary>
        /// Runs from weapon activation until a deactivation event for a weapon of the actor
        /// arrives.
        /// </summary>
        public FMODUnity.StudioEventEmitter AtkLoop;

        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.AtkCharge = null;
            this.AtkLoop = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, this.OnAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponActivation, EventDispatcher.EPriority.Display, this.OnWeaponActivationEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponDesactivation, EventDispatcher.EPriority.Display, this.OnWeaponDesactivationEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, this.OnAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponActivation, EventDispatcher.EPriority.Display, this.OnWeaponActivationEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponDesactivation, EventDispatcher.EPriority.Display, this.OnWeaponDesactivationEventHandler);
        }

        private void OnAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = args.Event as AttackStartEvent;

            // Only the owner is checked, so any weapon owned by the actor triggers the charge
            // sound.
            if (e.Weapon.Owner == this.Actor)
                this.AtkCharge.Play();
        }

        private void OnWeaponActivationEventHandler(PankapuEventArgs args)
        {
            WeaponActivationEvent e = args.Event as WeaponActivationEvent;

            // Starts the loop that OnWeaponDesactivationEventHandler stops.
            if(e.Weapon.Owner == this.Actor)
                this.AtkLoop.Play();
        }

        private void OnWeaponDesactivationEventHandler(PankapuEventArgs args)
        {
            WeaponDesactivationEvent e = args.Event as WeaponDesactivationEvent;

            if(e.Weapon.Owner == this.Actor)
                this.AtkLoop.Stop();
        }
    }
}
