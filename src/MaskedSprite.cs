using UnityEngine;

namespace Pankapu
{
    /// <summary>
    /// Allows applying a very simple mask when a sprite is drawn
    /// </summary>
    [RequireComponent(typeof(SpriteRenderer))]
    public class MaskedSprite : MonoBehaviour 
    {
        public SpriteRenderer Renderer;
        public Texture Mask;
		public float MainTextureRotation;

        private void Start()
        {
            // Renderer.material makes a per-instance material copy, so the mask affects only this
            // sprite.
            Renderer.material.SetTexture("_MaskTex", Mask);
        }
		/// <summary>
		/// The rotation matrix is pushed every frame so MainTextureRotation can be changed or
		/// animated at runtime.
		/// </summary>
		private void Update()
		{
			var QuaternionRot = Quaternion.Euler(0, 0, MainTextureRotation);
			Matrix4x4 matrix = Matrix4x4.TRS(Vector3.zero, QuaternionRot, Vector3.one);
			Renderer.material.SetMatrix("_TextureRotation", matrix);
		}
	}
}
