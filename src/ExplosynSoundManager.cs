/*
 * Plays the Explosyn enemy's sounds by listening to the global event dispatcher and to its
 * animator. Movement start, landing on ground and despawn start each trigger an emitter when the
 * event targets this manager's Actor. The explosion sound plays when a death "end" animation
 * begins. The charge and explosion sounds are skipped when the actor was killed by an explosion.
 * Handlers are registered in OnEnable and removed in OnDisable, so Animator must be assigned
 * before the component is enabled.
 */
using UnityEngine;
using FMODUnity;

namespace Pankapu
{
    public class ExplosynSoundManager : EnemySoundManager<Explosyn>
    {
        public StudioEventEmitter MoveEmitter;
        public StudioEventEmitter ExplosionChargeEmitter;
        public StudioEventEmitter ExplosionEmitter;
        public StudioEventEmitter LandEmitter;
        public ActorAnimator Animator;

        private void Start()
        {
            // Flattens the object onto z = 0 once at start; for example, a position of (3, 1, -2)
            // becomes (3, 1, 0).
            Vector3 pos = transform.position;
            pos.z = 0;
            transform.position = pos;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            MoveEmitter = null;
            ExplosionChargeEmitter = null;
            ExplosionEmitter = null;
            LandEmitter = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Removal in OnDisable must pass the same event type, priority and handler, or the
            // handler stays registered.
            EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, onGroundChangeEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Condition, onMovementStartEventHandler);
            Animator.AnimationStart += onAnimationStartEventHandler;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, onGroundChangeEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Condition, onMovementStartEventHandler);
            Animator.AnimationStart -= onAnimationStartEventHandler;
        }

        private void onAnimationStartEventHandler(Spine.TrackEntry trackEntry)
        {
            string animationName = trackEntry.Animation.Name;
            // Only these two death end animations trigger the explosion, and the names must match
            // exactly.
            if (animationName == "OK_death_03_end" || animationName == "OK_death_air_03_end")
            {
                // No explosion sound plays here when KilledByExplosion is set.
                if (!Actor.KilledByExplosion)
                {
                    ExplosionEmitter.Play();
                }
            }
        }

        private void onGroundChangeEventHandler(PankapuEventArgs args)
        {
            GroundChangeEvent e = args.Event as GroundChangeEvent;
            // Ground changes are broadcast for every actor, so only this manager's own Actor is
            // handled.
            if (e.Target.Equals(Actor))
            {
                // The landing sound needs a non-null new ground and a change that did not come
                // from the spawn frame, so an actor placed on the ground while spawning stays
                // silent.
                if (e.NewGround != null && !e.FromSpawnFrame)
                {
                    LandEmitter.Play();
                }
            }
        }

        protected override void onDespawnStartEventHandler(PankapuEventArgs args)
        {
            // The base handler runs first, then this handler filters on its own Actor.
            base.onDespawnStartEventHandler(args);
            DespawnStartEvent e = args.Event as DespawnStartEvent;
            if (e.Target == Actor)
            {
               // The charge sound at despawn start plays only when the actor was not killed by an
               // explosion.
               if (!Actor.KilledByExplosion)
               {
                   ExplosionChargeEmitter.Play();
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
    }
}
