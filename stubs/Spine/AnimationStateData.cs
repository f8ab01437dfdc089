// Stand-in for the Spine runtime (spine-csharp): the animation settings of a skeleton (no mixing: nothing is posed).
namespace Spine
{
	public class AnimationStateData
	{
		public SkeletonData skeletonData;

		public AnimationStateData(SkeletonData skeletonData) { this.skeletonData = skeletonData; }

		public SkeletonData SkeletonData { get { return skeletonData; } }
	}
}
