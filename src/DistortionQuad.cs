/*
 * Parallax quad that samples DistortionCamera's texture as _SecondTex and sets _Intensity every
 * frame from the main camera's orthographic size.
 */
using UnityEngine;

namespace Pankapu
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(MeshRenderer))]
	public class DistortionQuad : QuadParallax
    {
        public DistortionCamera Camera;
        public float DistortionUnit = 0.5f;

        #region Unity methods.

        protected override void Start()
        {
            base.Start();

			m_material.SetTexture("_SecondTex", Camera.TargetTexture);
		}

        public override void LateRun()
        {
            base.LateRun();

			// Converts DistortionUnit world units into a fraction of the view height. Example: 0.5
			// with orthographic size 5 (view height 10) gives 0.05.
			var intensity = DistortionUnit / (InSceneSingleton<GameManager>.Singleton.MainCamera.Camera.orthographicSize * 2);
			m_material.SetFloat("_Intensity", intensity);
		}

        #endregion
    }
}
