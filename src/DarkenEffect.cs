/*
 * Post-processing effect that blits the camera image through a material built from DarkenShader,
 * with DarkenCamera's render texture bound as _DarkenTexture. When the platform or shader check
 * fails, the image is copied through unchanged.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace Pankapu
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(Camera))]
	public class DarkenEffect : PostEffectsBase
    {
        public override bool CheckResources()
        {
            CheckSupport(false);
            m_darkenMaterial = CheckShaderAndCreateMaterial(DarkenShader, m_darkenMaterial);
            if (m_darkenMaterial)
            {
                // Runs on every OnRenderImage call, so the texture is bound each frame; a
                // DarkenCamera must be present for Singleton to return one.
                m_darkenMaterial.SetTexture("_DarkenTexture", DarkenCamera.Singleton.TargetTexture);
            }
            else
            {
                // A missing material counts as unsupported, which sends OnRenderImage down the
                // plain-copy path.
                isSupported = false;
            }

            if (!isSupported)
            {
                ReportAutoDisable();
            }
            return isSupported;
        }

        public void OnDisable()
        {
            if (m_darkenMaterial)
            {
                // The material is destroyed on disable; CheckShaderAndCreateMaterial builds a new
                // one on the next render.
                DestroyImmediate(m_darkenMaterial);
            }
        }

        public void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (!CheckResources())
            {
                Graphics.Blit(source, destination);
                return;
            }
            Graphics.Blit(source, destination, m_darkenMaterial);
        }

        public Shader DarkenShader;
        private Material m_darkenMaterial;
    }
}
