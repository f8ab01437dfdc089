using UnityEngine;

namespace Pankapu
{
	[ExecuteInEditMode]
	public class GravitySwitchDisplay : MonoBehaviour
	{
		public Transform BodyTransform;
	    public MeshRenderer Body;
	    public Material BaseMaterial;
	    public Color Tint;
	    public float SnapOffset;

		private Transform m_transform;
		private Material m_material;

		private readonly string MAIN_TEX_NAME = "_MainTex";

		[Header("Snap")]
		public bool SnapEnabled = true;
		public float SnapValue = 1.0f;

		void Awake()
		{
			updateSize();
		}

		void OnDestroy()
		{
			if (m_material)
			{
				Destroy(m_material);
				m_material = null;
			}

			BodyTransform = null;
			Body = null;
			BaseMaterial = null;
	        m_transform = null;
	        m_material = null;
		}

		/// <summary>
		/// The material is copied once so the Tint and tiling stay per instance. BaseMaterial is
		/// then cleared in play mode, and later calls reuse the copy.
		/// </summary>
		private void updateSize()
	    {
			if (m_material == null)
			{
				m_transform = GetComponent<Transform>();
				m_material = new Material(BaseMaterial);

	            Body.material = m_material;
	            if (Application.isPlaying)
	                BaseMaterial = null;
			}
			// Tiling follows the x scale, so a stretched switch repeats its texture instead of
			// stretching it. For example, a scale of 3 gives 3 repeats.
			m_material.SetTextureScale(MAIN_TEX_NAME, new Vector2(m_transform.localScale.x, 1));
	        m_material.SetColor("_Tint", Tint);
	    }
	}
}
