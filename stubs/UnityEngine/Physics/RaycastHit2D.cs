// Stand-in for the engine (UnityEngine): result of a 2D ray or line cast (false when nothing was hit).
namespace UnityEngine
{
	public struct RaycastHit2D
	{
		public Vector2 point { get; set; }
		public Vector2 normal { get; set; }
		public float distance { get; set; }
		public float fraction { get; set; }
		public Collider2D collider { get; internal set; }

		public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
	}
}
