// Stand-in for the Spine runtime for Unity (spine-unity): the component owning a skeleton instance (nothing is drawn).
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonRenderer : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset;
		public bool renderMeshes = true;
		[System.NonSerialized] public bool valid;
		[System.NonSerialized] public Skeleton skeleton;
		[System.NonSerialized] private Dictionary<Slot, Material> m_customSlotMaterials = new Dictionary<Slot, Material>();

		public SkeletonDataAsset SkeletonDataAsset { get { return skeletonDataAsset; } }
		public Skeleton Skeleton { get { Initialize(false); return skeleton; } }
		public Dictionary<Slot, Material> CustomSlotMaterials { get { return m_customSlotMaterials; } }

		// A skeleton already initialised is kept; a copy made by Instantiate gets none of the original's (not serialized) and builds its own.
		public virtual void Awake()
		{
			Initialize(false);
		}

		public virtual void ClearState()
		{
			valid = false;
			skeleton = null;
		}

		// Without a data asset the skeleton gets empty data, so names asked for get default bones and animations.
		public virtual void Initialize(bool overwrite)
		{
			if (valid && !overwrite) return;
			ClearState();
			var data = skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(false) : new SkeletonData();
			skeleton = new Skeleton(data);
			valid = true;
		}

		public virtual void LateUpdate()
		{
			if (valid) skeleton.UpdateWorldTransform();
		}
	}
}
