/*
 * Plays FMOD sounds for BrambleHeart: the ambient emitter follows spawn and despawn of its own
 * Actor and stops on disable, while Animator callbacks start the static sound when OK_static
 * begins and the spit sound on each spit event.
 */
namespace Pankapu
{
    using Spine;
    using UnityEngine;

    public class BrambleHeartSoundManager : EnemySoundManager<BrambleHeart>
    {
        #region Methods : private   //===================================

        /// <summary>
        /// Subscribes once, in Awake, so Animator must be assigned in the Inspector by then.
        /// </summary>
        private void Awake()
        {
            Animator.AnimationEvent    += onAnimationEventHandler;
            Animator.AnimationStart    += onAnimationStartedEventHandler;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            AmbientEmitter.Stop();
        }

        /// <summary>
        /// Events for other actors still reach the base handler but leave the ambient emitter
        /// alone.
        /// </summary>
        protected override void onSpawnStartEventHandler(PankapuEventArgs args)
        {
            base.onSpawnStartEventHandler(args);
            SpawnStartEvent e = args.Event as SpawnStartEvent;
            if(e.Target == Actor)
            {
                AmbientEmitter.Play();
            }
        }

        protected override void onDespawnStartEventHandler(PankapuEventArgs args)
        {
            base.onDespawnStartEventHandler(args);
            DespawnStartEvent e = args.Event as DespawnStartEvent;
            if (e.Target == Actor)
            {
                AmbientEmitter.Stop();
            }
        }

        private void onAnimationStartedEventHandler(TrackEntry trackEntry)
        {
            if(trackEntry.Animation.Name.Equals("OK_static"))
            {
                StaticEmitter.Play();
            }
        }

        private void onAnimationEventHandler(TrackEntry trackEntry, Spine.Event e)
        {
            // The same event name the animator uses to start its Spit state, so sound and visual
            // react to one Spine event.
            if(e.Data.Name == "spit")
            {
                SpitEmitter.Play();
            }
        }
        #endregion
        #region Definition - public     //===============================

        public ActorAnimator Animator;
        public FMODUnity.StudioEventEmitter StaticEmitter;
        public FMODUnity.StudioEventEmitter SpitEmitter;
        public FMODUnity.StudioEventEmitter AmbientEmitter;
        #endregion
    }
}
