/*
 * Shows a red or blue Spine hologram. Awake sets the colour's activation animation as the
 * skeleton's starting animation. PlayDisableAnimation plays the matching deactivation animation
 * once, then deactivates the object when an animation completes.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

namespace Pankapu
{
    [ExecuteInEditMode]
    public class ItopiaHologram : GameElement
    {
        public enum EColor
        {
            Blue,
            Red,
        }

        public EColor Color = EColor.Red;

        public SkeletonAnimation Skeleton;
        
        public const string BLUE_ACTIVATION_ANIMATION = "Blue_activation";
        public const string BLUE_DEACTIVATION_ANIMATION = "Blue_desactivation";
        public const string RED_ACTIVATION_ANIMATION = "Red_activation";
        public const string RED_DEACTIVATION_ANIMATION = "Red_desactivation";

        protected override void Awake()
        {
            base.Awake();
            
            // Any colour other than Red uses the blue animation.
            Skeleton.AnimationName = Color == EColor.Red ? RED_ACTIVATION_ANIMATION : BLUE_ACTIVATION_ANIMATION;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Skeleton = null;
        }
        
        /// <summary>
        /// The Complete handler is attached after SetAnimation, and the deactivation plays on track
        /// 0 without looping.
        /// </summary>
        public void PlayDisableAnimation()
        {
            // On actualise l'animationObject
            Skeleton.state.SetAnimation(0, Color == EColor.Red ? RED_DEACTIVATION_ANIMATION : BLUE_DEACTIVATION_ANIMATION, false);
            
            // Lorsqu'elle se termine, on désactive l'hologramme.
            Skeleton.state.Complete += onAnimationCompleteEventHandler;
        }

        void onAnimationCompleteEventHandler(TrackEntry trackEntry)
        {
            // Complete fires for any track entry that finishes, so the handler removes itself on
            // the first one.
            Skeleton.state.Complete -= onAnimationCompleteEventHandler;

            gameObject.SetActive(false);
        }
    }
}
