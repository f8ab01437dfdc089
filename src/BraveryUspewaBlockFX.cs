/*
 * Plays a one-shot Spine animation each time the object is enabled, and deactivates the object
 * when an animation on its state completes. Start sets the initialised flag and subscribes, and
 * updateSkeleton does nothing before that flag is set.
 */
namespace Pankapu
{
    public class BraveryUspewaBlockFX : UnityEngine.MonoBehaviour
    {
        public Spine.Unity.SkeletonAnimation Body;

        public string Animation = "OK_reflect";

        /// <summary>
        /// Stays false until Start, so the first OnEnable skips playing.
        /// </summary>
        private bool m_isInitialized;

        void Start()
        {
            this.m_isInitialized = true;
            this.Body.state.Complete += this.onAnimationCompleteEventHandler;
            this.updateSkeleton();
        }

        void OnDestroy()
        {
            this.Body = null;
        }

        void OnEnable()
        {
            this.updateSkeleton();
        }

        private void updateSkeleton()
        {
            if (this.m_isInitialized)
            {
                this.Body.state.SetAnimation(0, this.Animation, false);
            }
        }

        private void onAnimationCompleteEventHandler(Spine.TrackEntry trackEntry)
        {
            // Deactivating the object lets the next enable replay the animation from OnEnable.
            this.gameObject.SetActive(false);
        }
    }
}
