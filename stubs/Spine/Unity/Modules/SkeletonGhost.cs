// Stand-in for the Spine runtime for Unity (spine-unity modules): the ghost trail behind a skeleton (nothing is drawn).
using UnityEngine;

namespace Spine.Unity.Modules
{
	public class SkeletonGhost : MonoBehaviour
	{
		public bool ghostingEnabled = true;
		public Color color = new Color(1f, 1f, 1f, 0f);
	}
}
