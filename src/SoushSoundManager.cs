/*
 * Plays Soush sounds from three triggers. The attack emitter plays when this actor starts an
 * attack with a projectile weapon. The block emitter plays when a hit on this actor is blocked.
 * The hide emitter plays when the linked animator starts the block start or OK_block_end
 * animation. Dispatcher handlers use Condition priority.
 */
namespace Pankapu
{
    public class SoushSoundManager : EnemySoundManager<Soush>
    {
        // Actors
        public ActorAnimator Animator;

        // Sounds
        public FMODUnity.StudioEventEmitter BlockEmitter;
        public FMODUnity.StudioEventEmitter AttackEmitter;
        public FMODUnity.StudioEventEmitter HideEmitter;

        // Events handling
        protected override void OnEnable()
        {
            base.OnEnable();
            
            this.Animator.AnimationStart += new Spine.AnimationState.TrackEntryDelegate(this.OnAnimationStartedEventHandler);

            EventDispatcher.Singleton.addEventHandler(
                EEventType.AttackStart,
                EventDispatcher.EPriority.Condition,
                this.onAttackStartEventHandler
            );

            EventDispatcher.Singleton.addEventHandler(
                EEventType.WeaponHit,
                EventDispatcher.EPriority.Condition,
                this.onWeaponHitEventHandler
            );
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            
            this.Animator.AnimationStart -= new Spine.AnimationState.TrackEntryDelegate(this.OnAnimationStartedEventHandler);

            EventDispatcher.Singleton.removeEventHandler(
                EEventType.AttackStart,
                EventDispatcher.EPriority.Condition,
                this.onAttackStartEventHandler
            );

            EventDispatcher.Singleton.removeEventHandler(
                EEventType.WeaponHit,
                EventDispatcher.EPriority.Condition,
                this.onWeaponHitEventHandler
            );
        }
        private void onAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = args.Event as AttackStartEvent;

            // Weapons that are not projectiles start no sound here, even when this actor owns
            // them.
            if (e.Weapon.Owner == this.Actor && e.Weapon.IsProjectile)
                this.AttackEmitter.Play();
        }
        private void onWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent e = args.Event as WeaponHitEvent;

            if (e.Target == this.Actor && e.IsBlocked)
                this.BlockEmitter.Play();
        }
        private void OnAnimationStartedEventHandler(Spine.TrackEntry trackEntry)
        {
            string name = trackEntry.Animation.Name;
            
            // OK_block_end is matched as a literal because SoushAnimator has no constant for it.
            // It must match the name SoushController plays.
            if (name == SoushAnimator.BLOCK_START_ANIMATION || name == "OK_block_end")
                this.HideEmitter.Play();
        }
    }
}
