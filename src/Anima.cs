/*
 * Shows a water-style reflection. A second camera renders into a render texture, and that texture
 * is drawn on a mesh flipped vertically to match the main camera's view. Start builds the texture,
 * sizes the mesh and collider, then calls UpdateDisplayProperties to push the inspector values to
 * the material and the vertex colours. Each Update advances the distortion phase the shader reads.
 * OnPreCull rebuilds the texture and mesh scale whenever the main camera's orthographic size
 * changes, and keeps this object centred on the camera's x.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
    [ExecuteInEditMode]
    public class Anima : MonoBehaviour
    {
        #region Public Fields

        public float ReflectionHeight = 3f;
        public float BoxColliderOffset = 0.4f;
        public Transform Transform;
        public Camera ReflectionCamera;
        public BoxCollider2D BoxCollider;

        public Transform MeshTransform;
        public MeshRenderer MeshRenderer;
        public MeshFilter MeshFilter;

        [Range(0, 1)]
        public float DistortionIntensity = 0.2f;

        [Range(0, 1)]
        public float DistortionFrequency = 0.5f;

        public float DistortionSpeedRatio = 3f;

        [Range(0, 1)]
        public float MaxDistortionPosition = 0.5f;

        [Range(0, 1)]
        public float TopAlpha = 1f;

        [Range(0, 1)]
        public float BottomAlpha;

        public Color BaseColor = Color.white;
        #endregion

        #region Private Fields

        /// <summary>
        /// Owned by this component: destroyed when OnPreCull replaces it and again in OnDestroy.
        /// </summary>
        private RenderTexture m_renderTexture;
        private float m_distortionPhase;
        /// <summary>
        /// Main camera size the current texture was built for; OnPreCull compares against it to
        /// decide on a rebuild.
        /// </summary>
        private float m_previousOrthographicSize;

        #endregion

        #region MonoBehaviour Members

        private void Start()
        {
            initialize();
        }

        private void OnDestroy()
        {
            Transform = null;
            ReflectionCamera = null;
            BoxCollider = null;
            MeshTransform = null;
            MeshRenderer = null;
            MeshFilter = null;

            if (m_renderTexture)
            {
                Destroy(m_renderTexture);
            }
            m_renderTexture = null;
        }
        #endregion

        #region Private Methods

        private void initialize()
        {
            var camera = InSceneSingleton<GameManager>.Singleton.MainCamera.Camera;
            // Full main-camera width, height scaled by the ratio of the two cameras' sizes:
            // pixelHeight 1080, reflection size 2 and main size 5 give 1080 * 0.4 = 432 rows, so
            // texels keep the same world scale.
            m_renderTexture = new RenderTexture(camera.pixelWidth,
                                                (int)(camera.pixelHeight * (ReflectionCamera.orthographicSize / camera.orthographicSize)),
                                                0);
            m_renderTexture.wrapMode = TextureWrapMode.Repeat;
            m_previousOrthographicSize = camera.orthographicSize;

            ReflectionCamera.targetTexture = m_renderTexture;
            // X spans the main camera's world width (size 5 at 16:9 gives 5 * 2 * 1.78 = 17.8);
            // the negative y flips the rendered image upside down so it reads as a reflection.
            MeshTransform.localScale = new Vector3(camera.orthographicSize * 2f * camera.aspect, -ReflectionCamera.orthographicSize * 2f, 1);

            // BoxColliderOffset is turned into a fraction of the mesh height. With 0.4 and a
            // height of 4 the size becomes 0.9 and the offset 0.05, spanning -0.4 to 0.5, so the
            // +y edge stays at 0.5.
            BoxCollider.size = new Vector2(BoxCollider.size.x, 1f - BoxColliderOffset / Mathf.Abs(MeshTransform.localScale.y));
            BoxCollider.offset = new Vector2(BoxCollider.offset.x, BoxColliderOffset / Mathf.Abs(MeshTransform.localScale.y) * 0.5f);

            MeshRenderer.material.mainTexture = m_renderTexture;
            UpdateDisplayProperties();
        }

        /// <summary>
        /// Call again after changing any of these fields at runtime; the distortion speed and phase
        /// are not set here.
        /// </summary>
        public void UpdateDisplayProperties()
        {
            MeshRenderer.material.SetFloat("_TopAlpha", TopAlpha);
            MeshRenderer.material.SetFloat("_BottomAlpha", BottomAlpha);
            MeshRenderer.material.SetFloat("_DistortionIntensity", DistortionIntensity);
            MeshRenderer.material.SetFloat("_DistortionFreqency", DistortionFrequency);
			MeshRenderer.material.SetFloat("_MaxDistortionPosition", MaxDistortionPosition);

            // Four colours are written, and SetColors needs the list length to equal the mesh's
            // vertex count, so this expects a four-vertex quad.
            Mesh mesh = MeshFilter.mesh;
            var cols = new List<Color>();
            cols.Add(BaseColor);
            cols.Add(BaseColor); 
            cols.Add(BaseColor); 
            cols.Add(BaseColor); 
            mesh.SetColors(cols);

        }
        #endregion

        #region MonoBehaviour Members

        private void Update()
        {
            // Grows without reset by DistortionSpeedRatio per second; the shader reads it as an
            // ever-increasing phase.
            m_distortionPhase += Time.deltaTime * DistortionSpeedRatio;
            MeshRenderer.material.SetFloat("_DistortionPhase", m_distortionPhase);
        }

        /// <summary>
        /// Unity calls OnPreCull only on scripts attached to a camera's GameObject. Running here,
        /// any resize is applied before that camera renders the frame.
        /// </summary>
        private void OnPreCull()
        {
            var camera = InSceneSingleton<GameManager>.Singleton.MainCamera.Camera;
            if (camera.orthographicSize != m_previousOrthographicSize)
            {
                if (m_renderTexture)
                {
                    Destroy(m_renderTexture);
                }
                m_renderTexture = new RenderTexture(camera.pixelWidth,
                                                    (int)(camera.pixelHeight * (ReflectionCamera.orthographicSize / camera.orthographicSize)),
                                                    0);
                m_renderTexture.wrapMode = TextureWrapMode.Repeat;
                ReflectionCamera.targetTexture = m_renderTexture;
                MeshRenderer.material.mainTexture = m_renderTexture;
                // Same sizing as initialize; the box collider is not resized here, only at start.
                MeshTransform.localScale = new Vector3(camera.orthographicSize * 2f * camera.aspect, -ReflectionCamera.orthographicSize * 2f, 1);
                m_previousOrthographicSize = camera.orthographicSize;
            }
            // Follows the main camera horizontally only; y and z stay where they were placed.
            Transform.position = new Vector3(InSceneSingleton<GameManager>.Singleton.MainCamera.Position.x,
                                                      Transform.position.y,
                                                      Transform.position.z);
        }
        #endregion
    }
}
