// Stand-in for the Spine runtime for Unity (spine-unity): a skeleton animated on a UI canvas (nothing is drawn).
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
	public class SkeletonGraphic : MaskableGraphic
	{
		public SkeletonDataAsset skeletonDataAsset;
		public float timeScale = 1f;
		private Skeleton m_skeleton;
		private AnimationState m_state;

		public Skeleton Skeleton { get { Initialize(false); return m_skeleton; } }
		public AnimationState AnimationState { get { Initialize(false); return m_state; } }

		protected override void Awake()
		{
			base.Awake();
			m_skeleton = null;
			Initialize(false);
		}

		public void Initialize(bool overwrite)
		{
			if (m_skeleton != null && !overwrite) return;
			var data = skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(false) : new SkeletonData();
			m_skeleton = new Skeleton(data);
			m_state = new AnimationState(skeletonDataAsset != null ? skeletonDataAsset.GetAnimationStateData() : new AnimationStateData(data));
		}

		public virtual void Update()
		{
			Update(Time.deltaTime);
		}

		public virtual void Update(float deltaTime)
		{
			if (m_skeleton == null) return;
			m_state.Update(deltaTime * timeScale);
			m_state.Apply(m_skeleton);
			m_skeleton.UpdateWorldTransform();
		}
	}
}
