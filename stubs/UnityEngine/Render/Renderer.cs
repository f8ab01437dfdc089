// Stand-in for the engine (UnityEngine): renderers hold what the game sets and send OnBecameVisible/OnBecameInvisible as they enter or leave the cameras' view (no drawing).
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
	public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume }
}

namespace UnityEngine
{
	public class Renderer : Component
	{
		private bool m_enabled = true;
		private Material[] m_materials = new Material[] { new Material((Shader)null) };
		private bool m_wasVisible;

		// As the engine does when drawing, tells the object's scripts when it comes into or leaves every camera's view.
		static Renderer() { Simulation.Updating += delta => SendVisibility(); }

		private static void SendVisibility()
		{
			System.Collections.Generic.List<Camera> cameras = Camera.Live();
			foreach (Object o in Simulation.FindAll(typeof(Renderer), false))
			{
				var r = (Renderer)o;
				bool visible = r.m_enabled && Camera.SeesAny(r.bounds, cameras);
				if (visible == r.m_wasVisible) continue;
				r.m_wasVisible = visible;
				r.gameObject.SendMessage(visible ? "OnBecameVisible" : "OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
			}
		}

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
		// Seen by a live camera: enabled, active, and its bounds inside a camera's view.
		public bool isVisible { get { return m_enabled && gameObject != null && gameObject.activeInHierarchy && Camera.SeesAny(bounds); } }
		public int sortingLayerID { get; set; }
		public int sortingOrder { get; set; }
		public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
		public bool receiveShadows { get; set; }
		public Rendering.LightProbeUsage lightProbeUsage { get; set; }

		// World bounds: what is drawn, scaled by the transform, around its position (rotation is ignored).
		public Bounds bounds
		{
			get
			{
				Bounds local = LocalBounds();
				Vector3 s = transform != null ? transform.lossyScale : Vector3.one;
				Vector3 p = transform != null ? transform.position : Vector3.zero;
				Vector3 c = local.center, e = local.size;
				return new Bounds(p + new Vector3(c.x * s.x, c.y * s.y, c.z * s.z), new Vector3(Mathf.Abs(e.x * s.x), Mathf.Abs(e.y * s.y), Mathf.Abs(e.z * s.z)));
			}
		}

		// What is drawn, in local space: sprites and meshes override it.
		internal virtual Bounds LocalBounds() { return new Bounds(); }

		public Material sharedMaterial
		{
			get { return m_materials.Length > 0 ? m_materials[0] : null; }
			set { if (m_materials.Length == 0) m_materials = new Material[1]; m_materials[0] = value; }
		}

		public Material[] sharedMaterials { get { return (Material[])m_materials.Clone(); } set { m_materials = value != null ? (Material[])value.Clone() : new Material[0]; } }

		// Like the engine, reading material gives this renderer its own copy the first time (a copy of the renderer gets its own again).
		public Material material
		{
			get
			{
				if (m_materials.Length == 0 || m_materials[0] == null) return null;
				if (m_materials[0].m_owner != this) m_materials[0] = new Material(m_materials[0]) { m_owner = this };
				return m_materials[0];
			}
			set { sharedMaterial = value; if (value != null && value.m_owner == null) value.m_owner = this; }
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		internal override Bounds LocalBounds() { return sprite != null ? sprite.bounds : new Bounds(); }
	}

	public class MeshRenderer : Renderer
	{
		internal override Bounds LocalBounds()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds();
		}
	}

	public class MeshFilter : Component
	{
		private Mesh m_mesh;
		public Mesh sharedMesh { get { return m_mesh; } set { m_mesh = value; } }
		// Like the engine, reading mesh gives this filter its own copy the first time; a mesh set here is used as it is.
		public Mesh mesh
		{
			get { if (m_mesh == null || m_mesh.m_owner != this) m_mesh = m_mesh != null ? m_mesh.Copy(this) : new Mesh { m_owner = this }; return m_mesh; }
			set { m_mesh = value; if (value != null && value.m_owner == null) value.m_owner = this; }
		}
	}

	public class LineRenderer : Renderer
	{
		private Vector3[] m_positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };
		public float widthMultiplier { get; set; } = 1f;
		public void SetPosition(int index, Vector3 position) { m_positions[index] = position; }
	}

	public class TrailRenderer : Renderer
	{
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
	}
}
