// Stand-in for the Spine runtime (spine-csharp): the mix durations between animations of a skeleton.
using System.Collections.Generic;

namespace Spine
{
	public class AnimationStateData
	{
		public SkeletonData skeletonData;
		private readonly Dictionary<(string, string), float> m_mixes = new Dictionary<(string, string), float>();

		public AnimationStateData(SkeletonData skeletonData) { this.skeletonData = skeletonData; }

		public SkeletonData SkeletonData { get { return skeletonData; } }
		public float DefaultMix { get; set; }

		public void SetMix(string fromName, string toName, float duration) { m_mixes[(fromName, toName)] = duration; }

		public float GetMix(Animation from, Animation to)
		{
			float duration;
			return from != null && to != null && m_mixes.TryGetValue((from.Name, to.Name), out duration) ? duration : DefaultMix;
		}
	}
}
