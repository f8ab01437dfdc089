/*
 * Applies the Tint colour to every listed Spine skeleton once in Start, copying all four channels.
 */
using UnityEngine;

namespace Pankapu
{
	public class GhostFaithProjectileColor : MonoBehaviour {
		public Spine.Unity.SkeletonAnimation[] Skeletons;
		public Color Tint = Color.black;
		private void Start()
		{
			foreach(Spine.Unity.SkeletonAnimation skeleton in Skeletons)
			{
				skeleton.Skeleton.R = Tint.r;
				skeleton.Skeleton.G = Tint.g;
				skeleton.Skeleton.B = Tint.b;
				skeleton.Skeleton.A = Tint.a;
			}
		}
	}
}
