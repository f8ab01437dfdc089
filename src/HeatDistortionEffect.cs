/*
 * Image effect that draws the camera's frame through a shader together with HeatDistortionCamera's
 * texture. OnRenderImage calls CheckResources every frame, which creates the material if needed
 * and pushes the texture and Intensity. When resources are unsupported, the frame is copied from
 * source to destination unchanged.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace Pankapu
{
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class HeatDistortionEffect : PostEffectsBase
    {
        public Shader HeatDistortionShader;

        public float Intensity = 0.1f;
        
        private Material m_heatDistortionMaterial;

        public override bool CheckResources()
        {
            CheckSupport(false);

            m_heatDistortionMaterial = CheckShaderAndCreateMaterial(HeatDistortionShader, m_heatDistortionMaterial);

            if (m_heatDistortionMaterial)
            {
                // A HeatDistortionCamera must exist in the scene, since its Singleton supplies the
                // texture.
                m_heatDistortionMaterial.SetTexture("_SecondTex", HeatDistortionCamera.Singleton.TargetTexture);
                m_heatDistortionMaterial.SetFloat("_Intensity", Intensity);
            }
            else
                isSupported = false;

            // Any failure here turns the effect off through ReportAutoDisable, and OnRenderImage
            // falls back to a plain copy.
            if (!isSupported)
                ReportAutoDisable();
            return isSupported;
        }

        public void OnDisable() {
            if (m_heatDistortionMaterial) {
                DestroyImmediate (m_heatDistortionMaterial);
            }
        }

        public void OnRenderImage(RenderTexture source, RenderTexture destination) {
            if (!CheckResources ()) {
                Graphics.Blit (source, destination);
                return;
            }

            Graphics.Blit (source, destination, m_heatDistortionMaterial);
        }
    }
}
