// Stand-in for the engine (UnityEngine): a camera holding its settings and converting points for an orthographic view (no drawing).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		private float m_aspect = -1f;

		public float orthographicSize { get; set; } = 5f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public Color backgroundColor { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture { get; set; }

		public int pixelWidth { get { return Mathf.RoundToInt((targetTexture != null ? targetTexture.width : Screen.width) * rect.width); } }
		public int pixelHeight { get { return Mathf.RoundToInt((targetTexture != null ? targetTexture.height : Screen.height) * rect.height); } }

		// Width over height of the view unless set.
		public float aspect
		{
			get { return m_aspect > 0f ? m_aspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
			set { m_aspect = value; }
		}

		// Enabled cameras of active objects in the scene.
		internal static List<Camera> Live()
		{
			var list = new List<Camera>();
			foreach (Object o in Simulation.FindAll(typeof(Camera), false)) if (((Camera)o).enabled) list.Add((Camera)o);
			return list;
		}

		// Only set while the engine draws (gizmos, image effects); never here.
		public static Camera current { get { return null; } }

		// The first enabled camera tagged MainCamera, in order of depth.
		public static Camera main
		{
			get
			{
				Camera best = null;
				foreach (Camera c in Live())
					if (c.gameObject.tag == "MainCamera" && (best == null || c.depth < best.depth)) best = c;
				return best;
			}
		}

		public void Render() { }

		internal static bool SeesAny(Bounds bounds, List<Camera> cameras = null)
		{
			foreach (Camera c in cameras ?? Live())
			{
				float halfHeight = c.orthographicSize, halfWidth = c.orthographicSize * c.aspect;
				Vector3 p = c.transform.position;
				if (bounds.max.x >= p.x - halfWidth && bounds.min.x <= p.x + halfWidth && bounds.max.y >= p.y - halfHeight && bounds.min.y <= p.y + halfHeight) return true;
			}
			return false;
		}

		// Viewport (0..1 across the view, z = distance along the view) from a world point, for an orthographic camera.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight = orthographicSize, halfWidth = orthographicSize * aspect;
			return new Vector3(local.x / (2f * halfWidth) + 0.5f, local.y / (2f * halfHeight) + 0.5f, local.z);
		}
	}
}
