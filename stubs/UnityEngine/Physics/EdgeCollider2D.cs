// Stand-in for the engine (UnityEngine): open polyline 2D collider.
namespace UnityEngine
{
	public class EdgeCollider2D : Collider2D
	{
		private Vector2[] m_points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

		public Vector2[] points
		{
			get { return (Vector2[])m_points.Clone(); }
			set { m_points = (Vector2[])(value ?? new Vector2[0]).Clone(); }
		}

		internal override Shape2D WorldShape()
		{
			var w = new Vector2[m_points.Length];
			for (int i = 0; i < w.Length; i++) w[i] = ToWorld(m_points[i]);
			return Shape2D.Outline(false, w);
		}
	}
}
