// Stand-in for the engine (UnityEngine): 2D collider made of closed paths (later paths cut holes).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class PolygonCollider2D : Collider2D
	{
		private List<Vector2[]> m_paths = new List<Vector2[]>();

		public int pathCount
		{
			get { return m_paths.Count; }
			set { while (m_paths.Count > value) m_paths.RemoveAt(m_paths.Count - 1); while (m_paths.Count < value) m_paths.Add(new Vector2[0]); }
		}

		// The first path.
		public Vector2[] points
		{
			get { return m_paths.Count > 0 ? (Vector2[])m_paths[0].Clone() : new Vector2[0]; }
			set { SetPath(0, value); }
		}

		public Vector2[] GetPath(int index) => (Vector2[])m_paths[index].Clone();

		// Setting a path past the end adds the missing paths.
		public void SetPath(int index, Vector2[] points)
		{
			if (index < 0) throw new ArgumentOutOfRangeException(nameof(index));
			if (pathCount <= index) pathCount = index + 1;
			m_paths[index] = (Vector2[])(points ?? new Vector2[0]).Clone();
		}

		internal override Shape2D WorldShape()
		{
			var paths = new Vector2[m_paths.Count][];
			for (int i = 0; i < paths.Length; i++)
			{
				paths[i] = new Vector2[m_paths[i].Length];
				for (int j = 0; j < paths[i].Length; j++) paths[i][j] = ToWorld(m_paths[i][j]);
			}
			return Shape2D.Outline(true, paths);
		}
	}
}
