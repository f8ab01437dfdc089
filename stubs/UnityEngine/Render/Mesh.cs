// Stand-in for the engine (UnityEngine): a mesh holding its arrays (no drawing).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		private Vector3[] m_vertices = new Vector3[0];
		private List<int[]> m_triangles = new List<int[]> { new int[0] };
		private Vector3[] m_normals = new Vector3[0];
		private Vector2[] m_uv = new Vector2[0];
		private Color[] m_colors = new Color[0];
		internal MeshFilter m_owner;

		// Like the engine, arrays go in and come out as copies.
		public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; ComputeBounds(); } }
		public Vector2[] uv { get { return (Vector2[])m_uv.Clone(); } set { m_uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; } }
		public Color[] colors { get { return (Color[])m_colors.Clone(); } set { m_colors = value != null ? (Color[])value.Clone() : new Color[0]; } }
		public Color32[] colors32 { get { return System.Array.ConvertAll(colors, c => (Color32)c); } set { colors = System.Array.ConvertAll(value, c => (Color)c); } }
		public Bounds bounds { get; set; }

		public int[] triangles
		{
			get { var all = new List<int>(); foreach (int[] t in m_triangles) all.AddRange(t); return all.ToArray(); }
			set { m_triangles = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] }; }
		}

		public int subMeshCount
		{
			get { return m_triangles.Count; }
			set { while (m_triangles.Count < value) m_triangles.Add(new int[0]); if (value >= 1 && m_triangles.Count > value) m_triangles.RemoveRange(value, m_triangles.Count - value); }
		}

		/// <summary>
		/// Stores the indices with no check against the vertex count, a check Unity makes before it
		/// accepts them.
		/// </summary>
		public void SetTriangles(int[] indices, int submesh) { m_triangles[submesh] = (int[])indices.Clone(); }
		public void SetTriangles(List<int> indices, int submesh) { m_triangles[submesh] = indices.ToArray(); }
		public void SetColors(List<Color> inColors) { colors = inColors.ToArray(); }

		public void Clear()
		{
			m_vertices = new Vector3[0];
			m_triangles = new List<int[]> { new int[0] };
			uv = new Vector2[0];
			colors = new Color[0];
			m_normals = new Vector3[0];
			bounds = new Bounds();
		}

		private void ComputeBounds()
		{
			if (m_vertices.Length == 0) { bounds = new Bounds(); return; }
			Vector3 min = m_vertices[0], max = m_vertices[0];
			foreach (Vector3 v in m_vertices)
			{
				min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
				max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		public void RecalculateNormals()
		{
			var n = new Vector3[m_vertices.Length];
			// Every normal is set to Vector3.back whatever the triangles are, whereas Unity works
			// out each vertex normal from the faces that share it.
			for (int i = 0; i < n.Length; i++) n[i] = Vector3.back;
			m_normals = n;
		}

		internal Mesh Copy(MeshFilter owner)
		{
			var copy = new Mesh { m_owner = owner, name = name + " Instance", m_vertices = m_vertices, m_uv = m_uv, m_colors = m_colors, m_normals = m_normals, bounds = bounds };
			copy.m_triangles = new List<int[]>(m_triangles);
			return copy;
		}
	}
}
