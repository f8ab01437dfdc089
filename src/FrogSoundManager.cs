/*
 * Plays frog sounds in response to dispatcher events. The jump emitter plays when this frog starts
 * a jump, and the land emitter plays when it reaches new ground outside its spawn frame. OnEnable
 * registers both handlers and OnDisable removes them.
 */
using UnityEngine;
using FMODUnity;

namespace Pankapu
{
    public class FrogSoundManager : EnemySoundManager<Frog>
    {
        public StudioEventEmitter JumpEmitter;
        public StudioEventEmitter LandEmitter;

        protected override void OnDestroy()
        {
            base.OnDestroy();

            JumpEmitter = null;
            LandEmitter = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Condition, new PankapuEventHandler(onJumpStartEventHandler));
            EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, new PankapuEventHandler(onGroundChangeEventHandler));
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Condition, new PankapuEventHandler(onJumpStartEventHandler));
            EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, new PankapuEventHandler(onGroundChangeEventHandler));
        }

        private void onJumpStartEventHandler(PankapuEventArgs args)
        {
            var jumpStartEvent = args.Event as JumpStartEvent;

            // Reference comparison against the actor this manager belongs to; events for other
            // frogs are ignored.
            if (jumpStartEvent.Target == Actor)
                JumpEmitter.Play();
        }

        private void onGroundChangeEventHandler(PankapuEventArgs args)
        {
            var groundChangeEvent = args.Event as GroundChangeEvent;

            if (Actor.Equals(groundChangeEvent.Target))
            {
                // Ground changes raised in the spawn frame are skipped, so placing the frog on
                // ground at spawn makes no landing sound. NewGround must also be set.
                if (!groundChangeEvent.FromSpawnFrame && groundChangeEvent.NewGround)
                {
                    LandEmitter.Play();
                }
            }
        }
    }
}
