/*
 * Plays this enemy's FMOD emitters in response to dispatched events, each filtered to this actor.
 * Attack start plays the attack sound, and a stun caused by the slap's own weapon swaps it for the
 * stun sound. A grapple end plays the throw sound and a from-ground spawn plays the spawn sound. A
 * despawn while dead stops the stun sound.
 */
namespace Pankapu {
    public class SlapSoundManager : EnemySoundManager {
        public FMODUnity.StudioEventEmitter AttackEmitter;
        public FMODUnity.StudioEventEmitter ThrowEmitter;
        public FMODUnity.StudioEventEmitter StunEmitter;
        public FMODUnity.StudioEventEmitter SpawnEmitter;
        private Slap m_slap;
        private void Awake() {
            // Null when the actor is not a Slap; the dizziness handler reads its weapon.
            m_slap = Actor as Slap;
        }

        protected override void OnDestroy() {
            base.OnDestroy();

            AttackEmitter = null;
            ThrowEmitter = null;
            StunEmitter = null;
            SpawnEmitter = null;

            m_slap = null;
        }

        protected override void OnEnable() {
            base.OnEnable();

            // Registered at condition priority.
            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Condition, onDizzinessStartEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponGrappleActorEnd, EventDispatcher.EPriority.Condition, onWeaponGrappleEndEventHandler);
        }

        protected override void OnDisable() {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Condition, onDizzinessStartEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponGrappleActorEnd, EventDispatcher.EPriority.Condition, onWeaponGrappleEndEventHandler);
        }

        private void onAttackStartEventHandler(PankapuEventArgs args) {
            AttackStartEvent e = args.Event as AttackStartEvent;
            // Matched by weapon owner, so any weapon this actor owns plays the attack sound.
            if(e.Weapon.Owner == Actor) {
                AttackEmitter.Play();
            }
        }

        private void onDizzinessStartEventHandler(PankapuEventArgs args) {
            DizzinnessStartEvent e = args.Event as DizzinnessStartEvent;
            // Only a stun whose source is the slap's own weapon cuts the attack sound; other
            // dizziness plays nothing here.
            if(e.Actor == Actor && e.Source == m_slap.Weapon) {
                AttackEmitter.Stop();
                StunEmitter.Play();
            }
        }

        protected override void onSpawnStartEventHandler(PankapuEventArgs args) {
            base.onSpawnStartEventHandler(args);

            SpawnStartEvent e = args.Event as SpawnStartEvent;
            // Only the from-ground spawn plays a sound; invoked spawns are silent here.
            if(e.Target == Actor && e.SpawnID == SlapAnimator.SPAWN_ID_FROM_GROUND) {
                SpawnEmitter.Play();
            }
        }

        private void onWeaponGrappleEndEventHandler(PankapuEventArgs args) {
            WeaponGrappleActorEndEvent e = args.Event as WeaponGrappleActorEndEvent;
            // Grapple end is when the held actor is thrown, so the throw sound plays here.
            if(e.Weapon.Owner == Actor) {
                ThrowEmitter.Play();
            }
        }

        protected override void onDespawnStartEventHandler(PankapuEventArgs args) {
            base.onDespawnStartEventHandler(args);

            DespawnStartEvent e = args.Event as DespawnStartEvent;
            // The stun sound is stopped only for a despawn where the actor is dead.
            if(e.Target == Actor && e.Target.IsDead == true) {
                StunEmitter.Stop();
            }
        }
    }
}
