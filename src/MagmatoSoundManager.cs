/*
 * Plays FMOD emitters for Magmato animations: when the assigned animator starts a spit,
 * explosion-start or explosion-end animation, the matching emitter plays. Start sets the object's
 * z position to zero. The animator subscription follows enable and disable, so Animator must be
 * assigned before the component is enabled.
 */
using UnityEngine;

using Spine;

namespace Pankapu
{
    public class MagmatoSoundManager : EnemySoundManager
    {
        public FMODUnity.StudioEventEmitter InvokeEmitter;
        public FMODUnity.StudioEventEmitter ExplosionChargeEmitter;
        public FMODUnity.StudioEventEmitter ExplosionEmitter;
        public ActorAnimator Animator;

        void Start()
        {
            Vector3 temp = transform.position;
            temp.z = 0;
            transform.position = temp;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            InvokeEmitter = null;
            ExplosionChargeEmitter = null;
            ExplosionEmitter = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            Animator.AnimationStart += onAnimationStartEventHandler;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            Animator.AnimationStart -= onAnimationStartEventHandler;
        }

        /// <summary>
        /// Matches by animation name, and only the first matching branch runs; any other animation
        /// plays nothing.
        /// </summary>
        void onAnimationStartEventHandler(TrackEntry trackEntry)
        {
            string animation = trackEntry.Animation.Name;

            if(animation == MagmatoAnimator.OK_spit)
            {
                InvokeEmitter.Play();
            }
            else if(animation == MagmatoAnimator.OK_explosion_01_start)
            {
                ExplosionChargeEmitter.Play();
            }
            else if(animation == MagmatoAnimator.OK_explosion_03_end)
            {
                ExplosionEmitter.Play();
            }
        }
    }
}
