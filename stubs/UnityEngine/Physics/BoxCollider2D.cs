// Stand-in for the engine (UnityEngine): box-shaped 2D collider.
namespace UnityEngine
{
	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;

		internal override Shape2D WorldShape()
		{
			Vector2 h = size * 0.5f;
			return Shape2D.Outline(true, new[] { ToWorld(new Vector2(-h.x, -h.y)), ToWorld(new Vector2(h.x, -h.y)), ToWorld(new Vector2(h.x, h.y)), ToWorld(new Vector2(-h.x, h.y)) });
		}
	}
}
