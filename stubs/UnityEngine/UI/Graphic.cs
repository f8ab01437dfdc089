// Stand-in for the engine's UI (UnityEngine.UI): graphics holding what the game sets; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class Graphic : EventSystems.UIBehaviour
	{
		protected static Texture2D s_WhiteTexture = new Texture2D(4, 4) { name = "UnityWhite" };
		private Material m_material;
		private Color m_color = Color.white;

		private static readonly Material s_defaultMaterial = new Material((Shader)null) { name = "Default UI Material" };

		public virtual Color color { get { return m_color; } set { m_color = value; SetVerticesDirty(); } }
		public virtual Material material { get { return m_material ?? s_defaultMaterial; } set { m_material = value; } }
		public virtual Texture mainTexture { get { return s_WhiteTexture; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }

		/// <summary>
		/// This does nothing here, so OnPopulateMesh is never reached. In Unity it schedules a
		/// geometry rebuild that calls it.
		/// </summary>
		public virtual void SetVerticesDirty() { }

		protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
	}

	public class MaskableGraphic : Graphic
	{
	}

	public class VertexHelper
	{
		private readonly List<Vector3> m_positions = new List<Vector3>();
		private readonly List<Color> m_colors = new List<Color>();
		private readonly List<Vector2> m_uvs = new List<Vector2>();
		private readonly List<int> m_indices = new List<int>();

		public void Clear() { m_positions.Clear(); m_colors.Clear(); m_uvs.Clear(); m_indices.Clear(); }
		public void AddVert(Vector3 position, Color color, Vector2 uv0) { m_positions.Add(position); m_colors.Add(color); m_uvs.Add(uv0); }
		public void AddTriangle(int idx0, int idx1, int idx2) { m_indices.Add(idx0); m_indices.Add(idx1); m_indices.Add(idx2); }
	}
}
