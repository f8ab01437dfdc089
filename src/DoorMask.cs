/*
 * Every frame after updates, even in the editor, copies TextureOffset and Tint into the renderer
 * material's _MainTex offset and _Color.
 */
using UnityEngine;

namespace Pankapu
{
	[ExecuteInEditMode]
	public class DoorMask : MonoBehaviour
	{
		public Renderer Renderer;
		public Vector2 TextureOffset = Vector2.zero;
		public Color Tint = Color.white;

		void OnDestroy()
		{
			Renderer = null;
		}

		void LateUpdate()
		{
			Renderer.material.SetTextureOffset("_MainTex", TextureOffset);
			Renderer.material.SetColor("_Color", Tint);
		}
	}
}
