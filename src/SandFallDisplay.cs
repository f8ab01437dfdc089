/*
 * Draws a scrolling sand fall sized to a BoxCollider2D, with a particle emitter along its bottom.
 * Awake runs updateMesh once. updateMesh clones BaseMaterial into a private material, scales the
 * four texture layers and the mesh to the collider, then sizes and places the particle emitter and
 * the end marker. Run moves each layer's offset by its speed times Time.deltaTime and writes all
 * four offsets to that material, so Run needs Awake to have created it.
 */
using UnityEngine;

namespace Pankapu
{
	[RequireComponent(typeof(BoxCollider2D))]
	[ExecuteInEditMode]
	public class SandFallDisplay : GameElement
	{
		public BoxCollider2D Collider;
		public Transform MeshTransform;
		public MeshRenderer MeshRenderer;
		public Material BaseMaterial;
		[Header("Particles")]
		public ParticleSystem ParticlesEmitter;
		public Transform ParticlesEndTransform;

		public Vector2 MainTextureSize = Vector2.one;
		public Vector2 MainTextureOffset = Vector2.zero;
		public Vector2 MainTextureOffsetSpeed = Vector2.left;
		public Vector2 SecondaryTextureSize = Vector2.one;
		public Vector2 SecondaryTextureOffset = Vector2.zero;
		public Vector2 SecondaryTextureOffsetSpeed = Vector2.left;
		public Vector2 ThirdTextureSize = Vector2.one;
		public Vector2 ThirdTextureOffset = Vector2.zero;
		public Vector2 ThirdTextureOffsetSpeed = Vector2.left;
		public Vector2 FourthTextureSize = Vector2.one;
		public Vector2 FourthTextureOffset = Vector2.zero;
		public Vector2 FourthTextureOffsetSpeed = Vector2.left;
		public float ParticlesRateByUnit = 5f;
		public float ParticlesSizeOffset = -.5f;

		/// <summary>
		/// Copy of BaseMaterial made by updateMesh and owned by this component, so each sand fall
		/// scrolls on its own.
		/// </summary>
		private Material m_material;

		private const string MAIN_TEX_NAME = "_MainTex";
		private const string SECOND_TEX_NAME = "_SecondTex";
		private const string THIRD_TEX_NAME = "_ThirdTex";
		private const string FOURTH_TEX_NAME = "_FourthTex";

		protected override void Awake()
		{
			base.Awake();

			updateMesh();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Collider = null;
			MeshTransform = null;
			MeshRenderer = null;
			BaseMaterial = null;
			ParticlesEmitter = null;
			ParticlesEndTransform = null;

			// A material created with new Material is not released with the component, so it is
			// destroyed here.
			if (m_material)
			{
				Destroy(m_material);

				m_material = null;
			}
		}

		public override void Run()
		{
			base.Run();

			MainTextureOffset += Time.deltaTime * MainTextureOffsetSpeed;
			SecondaryTextureOffset += Time.deltaTime * SecondaryTextureOffsetSpeed;
			ThirdTextureOffset += Time.deltaTime * ThirdTextureOffsetSpeed;
			FourthTextureOffset += Time.deltaTime * FourthTextureOffsetSpeed;
			m_material.SetTextureOffset(MAIN_TEX_NAME, MainTextureOffset);
			m_material.SetTextureOffset(SECOND_TEX_NAME, SecondaryTextureOffset);
			m_material.SetTextureOffset(THIRD_TEX_NAME, ThirdTextureOffset);
			m_material.SetTextureOffset(FOURTH_TEX_NAME, FourthTextureOffset);
		}

		private void updateMesh()
		{
			if (m_material == null)
			{
				m_material = new Material(BaseMaterial);
				MeshRenderer.material = m_material;
			}

			// Scale is the collider size divided by the tile size. A 4 by 6 collider with a 2 by 2
			// MainTextureSize repeats the texture twice across and three times down. Every size
			// component must be nonzero.
			m_material.SetTextureScale(MAIN_TEX_NAME, new Vector2(Collider.size.x / MainTextureSize.x, Collider.size.y / MainTextureSize.y));
			m_material.SetTextureOffset(MAIN_TEX_NAME, MainTextureOffset);
			m_material.SetTextureScale(SECOND_TEX_NAME, new Vector2(Collider.size.x / SecondaryTextureSize.x, Collider.size.y / SecondaryTextureSize.y));
			m_material.SetTextureOffset(SECOND_TEX_NAME, SecondaryTextureOffset);
			m_material.SetTextureScale(THIRD_TEX_NAME, new Vector2(Collider.size.x / ThirdTextureSize.x, Collider.size.y / ThirdTextureSize.y));
			m_material.SetTextureOffset(THIRD_TEX_NAME, ThirdTextureOffset);
			m_material.SetTextureScale(FOURTH_TEX_NAME, new Vector2(Collider.size.x / FourthTextureSize.x, Collider.size.y / FourthTextureSize.y));
			m_material.SetTextureOffset(FOURTH_TEX_NAME, FourthTextureOffset);

			// The mesh follows the collider only here, so after the collider changes, updateMesh
			// has to run again.
			MeshTransform.localScale = new Vector3(Collider.size.x, Collider.size.y, MeshTransform.localScale.z);
			MeshTransform.localPosition = new Vector3(Collider.offset.x, Collider.offset.y, MeshTransform.localPosition.z);

			var shape = ParticlesEmitter.shape;

			// A collider 6 high with the default offset of -0.5 gives a radius of 6 * 0.5 - 0.5 =
			// 2.5.
			shape.radius = Collider.size.y * .5f + ParticlesSizeOffset;

			var emission = ParticlesEmitter.emission;

			// Emission scales with the emitter's diameter: 5 per unit times 2.5 * 2 gives 25
			// particles per second.
			emission.rateOverTime = ParticlesRateByUnit * shape.radius * 2f;

			// Places the emitter near the bottom edge: -(6 - 0.5) * 0.5 = -2.75 for the same
			// collider.
			ParticlesEmitter.transform.localPosition = new Vector3(0f, -(Collider.size.y + ParticlesSizeOffset) * .5f, 0f);

			var particlesEndLocalPos = ParticlesEndTransform.localPosition;

			// The end marker sits a full collider height below the origin, -6 here, and keeps its
			// x and z.
			particlesEndLocalPos.y = -Collider.size.y;

			ParticlesEndTransform.localPosition = particlesEndLocalPos;
		}
	}
}
