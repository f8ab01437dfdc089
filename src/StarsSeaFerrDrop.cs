/*
 * Builds a quad mesh for a falling drop and scrolls its texture. Awake sizes the mesh once, and
 * Run shifts the main texture offset by DropOffsetByTime per second.
 */
using UnityEngine;

namespace Pankapu
{
	[ExecuteInEditMode]
	public class StarsSeaFerrDrop : GameElement
	{
		public MeshFilter MeshFilter;
		public MeshRenderer MeshRenderer;
		public Vector2 DropSize = new Vector2(2f, 1000f);
		public float PixelsByUnit = 100f;
		public Vector2 DropOffsetByTime = new Vector2(0f, -8f);

		private Mesh m_mesh;
		private Vector2 m_textureOffset;

		protected override void Awake()
		{
			base.Awake();

			updateSize();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			MeshFilter = null;
			MeshRenderer = null;

			m_mesh = null;
		}

		public override void Run()
		{
			base.Run();

			m_textureOffset += DropOffsetByTime * Time.deltaTime;
			MeshRenderer.material.SetTextureOffset("_MainTex", m_textureOffset);
		}

		private void updateSize()
		{
			if (m_mesh == null)
			{
				m_mesh = new Mesh();
				MeshFilter.mesh = m_mesh;
			}

			// The quad hangs down from the origin: DropSize.x wide, centred on x, and DropSize.y
			// deep.
			var vertices = new Vector3[]
			{
				new Vector3(-DropSize.x * .5f, 0f),
				new Vector3(DropSize.x * .5f, 0f),
				new Vector3(DropSize.x * .5f, -DropSize.y),
				new Vector3(-DropSize.x * .5f, -DropSize.y)
			};
			var material = MeshRenderer.material;
			// The UVs repeat the texture once per its size in units. A 64 by 128 pixel texture at
			// 100 pixels per unit on a 2 by 1000 drop gives UV extents of 3.125 by 781.25.
			var texWidthUnits = DropSize.x / (material.mainTexture.width / PixelsByUnit);
			var texHeightUnits = DropSize.y / (material.mainTexture.height / PixelsByUnit);
			var uv = new Vector2[]
			{
				new Vector2(0f, 0f),
				new Vector2(texWidthUnits, 0f),
				new Vector2(texWidthUnits, texHeightUnits),
				new Vector2(0f, texHeightUnits)
			};
			var indices = new int[] { 0, 1, 2, 0, 2, 3 };

			// Clearing first lets the new vertex array be set without the old triangle indices
			// pointing past it.
			m_mesh.Clear();
			m_mesh.vertices = vertices;
			m_mesh.uv = uv;
			m_mesh.triangles = indices;
		}
	}
}
