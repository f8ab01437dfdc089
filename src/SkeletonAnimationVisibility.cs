/*
 * Turns a Spine animation component off while its mesh renderer is seen by no camera, and back on
 * when it becomes visible.
 */
using UnityEngine;

using Spine.Unity;

namespace Pankapu
{
	[RequireComponent(typeof(SkeletonAnimation))]
	[RequireComponent(typeof(MeshRenderer))]
	public class SkeletonAnimationVisibility : MonoBehaviour
	{
		public SkeletonAnimation SkeletonAnimation;
		public MeshRenderer Renderer;

		/// <summary>
		/// The visibility callbacks fire only on a change, so an object that starts off-screen is
		/// disabled here.
		/// </summary>
		private void Start()
		{
			if (!Renderer.isVisible)
			{
				SkeletonAnimation.enabled = false;
			}
		}

		private void OnDestroy()
		{
			SkeletonAnimation = null;
			Renderer = null;
		}

		private void OnBecameVisible()
		{
			SkeletonAnimation.enabled = true;
		}

		private void OnBecameInvisible()
		{
			SkeletonAnimation.enabled = false;
		}
	}
}
