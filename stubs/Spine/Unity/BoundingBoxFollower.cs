// Stand-in for the Spine runtime for Unity (spine-unity): follows a slot's bounding box with a polygon collider.
using UnityEngine;

namespace Spine.Unity
{
	public class BoundingBoxFollower : MonoBehaviour
	{
		// The follower's colliders sit on its own object, one per bounding box; the enabled one is current.
		public PolygonCollider2D CurrentCollider
		{
			get
			{
				foreach (var collider in GetComponents<PolygonCollider2D>()) if (collider.enabled) return collider;
				return null;
			}
		}
	}
}
