/*
 * Restarts one non-looping Spine animation on track 0 whenever the object is enabled, and skips
 * this while the skeleton has no state yet.
 */
namespace Pankapu
{
    public class BraveryUspewaExplosionItem : UnityEngine.MonoBehaviour
    {
        public Spine.Unity.SkeletonAnimation Skeleton;
        public string AnimationName = "animation";

        void OnDestroy()
        {
            this.Skeleton = null;
        }
        void OnEnable()
        {
            if (this.Skeleton.state != null)
            {
                this.Skeleton.state.SetAnimation(0, this.AnimationName, false);
            }
        }
    }
}
