// Stand-in for the Spine runtime for Unity (spine-unity): the asset holding a skeleton's data.
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonDataAsset : ScriptableObject
	{
		private SkeletonData m_skeletonData;
		private AnimationStateData m_stateData;

		// No skeleton file is read: the data starts empty and the start or a test fills it
		// (GetSkeletonData(true).AddAnimation(...), AddBone, AddSlot, AddSkin).
		public SkeletonData GetSkeletonData(bool quiet)
		{
			if (m_skeletonData == null) m_skeletonData = new SkeletonData { Name = name };
			return m_skeletonData;
		}

		public AnimationStateData GetAnimationStateData()
		{
			if (m_stateData == null) m_stateData = new AnimationStateData(GetSkeletonData(true));
			return m_stateData;
		}

		public void Clear()
		{
			m_skeletonData = null;
			m_stateData = null;
		}
	}
}
