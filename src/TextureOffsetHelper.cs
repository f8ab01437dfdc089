/*
 * Scrolls the offsets of named textures on a renderer's material. OnEnable reapplies each entry's
 * stored offset and tiling. Run advances each offset by its speed times Time.deltaTime times
 * OffsetSpeedMultiplier. The offsets build up inside the entries, so scrolling resumes where it
 * stopped after re-enabling.
 */
using UnityEngine;

namespace Pankapu
{
	[RequireComponent(typeof(Renderer))]
	public class TextureOffsetHelper : GameElement
	{
		[System.Serializable]
		public class Texture
		{
			public string Name = "_MainTex";
			public Vector2 Offset = Vector2.zero;
			public Vector2 OffsetSpeed = Vector2.left;
			public Vector2 Tiling = Vector2.one;
		}

		public Renderer Target;
		public Texture[] Textures;

		/// <summary>
		/// Not serialized, so it goes back to 1 on load and changes only from code.
		/// </summary>
		[System.NonSerialized]
		public float OffsetSpeedMultiplier = 1f;

		private Material m_material;

		protected override void Awake()
		{
			base.Awake();

			m_material = Target.material;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			for (int i = 0; i < Textures.Length; i++)
			{
				var texture = Textures[i];

				m_material.SetTextureOffset(texture.Name, texture.Offset);
				m_material.SetTextureScale(texture.Name, texture.Tiling);
			}
		}

		public override void Run()
		{
			base.Run();

			for (int i = 0; i < Textures.Length; i++)
			{
				var texture = Textures[i];

				texture.Offset += texture.OffsetSpeed * Time.deltaTime * OffsetSpeedMultiplier;
				m_material.SetTextureOffset(texture.Name, texture.Offset);
				m_material.SetTextureScale(texture.Name, texture.Tiling);
			}
		}
	}
}
