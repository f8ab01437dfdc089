/*
 * Sizes a quad to a 2D box collider and scrolls three tiled textures across it. UpdateMesh builds
 * a private copy of BaseMaterial once and sets each texture's tiling to the collider size divided
 * by that texture's world size. It also fits the mesh transform to the collider's size and offset.
 * Run then advances the three texture offsets every frame. Because the class runs in edit mode,
 * the UpdateMesh call in Awake also lays out the area in the editor.
 */
using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Displays a wind area with scrolling textures sized to its collider.
	/// </summary>
	[RequireComponent(typeof(BoxCollider2D))]
	[ExecuteInEditMode]
	public class WindDisplay : GameElement
	{
		public BoxCollider2D Collider;
		public Transform MeshTransform;
		public MeshRenderer MeshRenderer;

		public Material BaseMaterial;

		private Material m_material;

		/// <summary>
		/// World size covered by one repeat of the texture; the tiling is the collider size divided
		/// by this.
		/// </summary>
		public Vector2 MainTextureSize = Vector2.one;
		public Vector2 MainTextureOffset = Vector2.zero;
        /// <summary>
        /// Offset change per second, added to the matching offset in Run.
        /// </summary>
        public Vector2 MainTextureOffsetSpeed = Vector2.left;
		public Vector2 SecondaryTextureSize = Vector2.one;
		public Vector2 SecondaryTextureOffset = Vector2.zero;
        public Vector2 SecondaryTextureOffsetSpeed = Vector2.left * 2f;
		public Vector2 ThirdTextureSize = Vector2.one;
        public Vector2 ThirdTextureOffset = Vector2.zero;
        public Vector2 ThirdTextureOffsetSpeed = Vector2.left * 2f;

        /// <summary>
        /// Sent as both the z and w components of _AlphaInfo.
        /// </summary>
        public float AlphaGradientSize = 0.1f;

		private const string MAIN_TEX_NAME = "_MainTex";
		private const string SECOND_TEX_NAME = "_SecondTex";
		private const string THIRD_TEX_NAME = "_ThirdTex";

		/// <summary>
		/// Awake this instance.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
            // Run writes to m_material without checking it, so the material must already exist
            // before then; this call creates it.
            UpdateMesh();
		}

		/// <summary>
		/// Event callback called when the behaviour is destroyed.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (m_material)
			{
				// The material was made with new Material in UpdateMesh and belongs to this
				// component, so it is destroyed here along with it.
				Destroy(m_material);
				m_material = null;
			}

			Collider = null;
			MeshTransform = null;
			MeshRenderer = null;

			BaseMaterial = null;
		}

		public override void Run()
		{
			base.Run();

			// Offsets accumulate without wrapping. A speed of (-1, 0) moves the main texture one
			// tile leftwards per second.
			MainTextureOffset += Time.deltaTime * MainTextureOffsetSpeed;
			SecondaryTextureOffset += Time.deltaTime * SecondaryTextureOffsetSpeed;
			ThirdTextureOffset += Time.deltaTime * ThirdTextureOffsetSpeed;
			m_material.SetTextureOffset(MAIN_TEX_NAME, MainTextureOffset);
			m_material.SetTextureOffset(SECOND_TEX_NAME, SecondaryTextureOffset);
			m_material.SetTextureOffset(THIRD_TEX_NAME, ThirdTextureOffset);
		}

		public void UpdateMesh()
		{
			if (m_material == null)
			{
				m_material = new Material(BaseMaterial);
				MeshRenderer.material = m_material;
			}
			
			// Tiling example: a 6 x 2 collider with a 2 x 1 texture size gives a scale of (3, 2),
			// so the texture repeats three times across and twice up.
			m_material.SetTextureScale(MAIN_TEX_NAME, new Vector2(Collider.size.x / MainTextureSize.x, Collider.size.y / MainTextureSize.y));
			m_material.SetTextureOffset(MAIN_TEX_NAME, MainTextureOffset);
			m_material.SetTextureScale(SECOND_TEX_NAME, new Vector2(Collider.size.x / SecondaryTextureSize.x, Collider.size.y / SecondaryTextureSize.y));
			m_material.SetTextureOffset(SECOND_TEX_NAME, SecondaryTextureOffset);
			m_material.SetTextureScale(THIRD_TEX_NAME, new Vector2(Collider.size.x / ThirdTextureSize.x, Collider.size.y / ThirdTextureSize.y));
			m_material.SetTextureOffset(THIRD_TEX_NAME, ThirdTextureOffset);
			// The first two components are half the main texture's tiling, e.g. (1.5, 1) for a 6 x
			// 2 collider with a 2 x 1 texture size.
			m_material.SetVector("_AlphaInfo", new Vector4(Collider.size.x / MainTextureSize.x * 0.5f, Collider.size.y / MainTextureSize.y * 0.5f, AlphaGradientSize, AlphaGradientSize));
			
			// Matches the mesh's x and y scale to the collider size and centres it on the collider
			// offset, leaving z scale and z position unchanged.
			MeshTransform.localScale = new Vector3(Collider.size.x, Collider.size.y, MeshTransform.localScale.z);
			MeshTransform.localPosition = new Vector3(Collider.offset.x, Collider.offset.y, MeshTransform.localPosition.z);
        }
    }
}
