/*
 * Renders a secondary camera into a screen-sized render texture that DistortionQuad samples.
 * Before each cull it copies the main camera's position and matches its orthographic size. The
 * static Singleton looks the instance up lazily and is cleared when that instance is destroyed.
 */
using UnityEngine;

namespace Pankapu
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(Camera))]
	public class DistortionCamera : MonoBehaviour
    {
        public RenderTexture TargetTexture { get; private set; }
        private Camera m_camera;

        #region Singleton.

        protected static DistortionCamera s_singleton;
        public static DistortionCamera Singleton
        {
            get
            {
                if (s_singleton == null)
                {
                    s_singleton = FindObjectOfType<DistortionCamera>();
                }
                return s_singleton;
            }
        }

        #endregion

        public void Awake()
        {
            m_camera = GetComponent<Camera>();
            // Falls back to 1920 by 1080 when the screen reports a zero dimension; the size is
            // fixed after Awake.
            TargetTexture = new RenderTexture(Screen.width == 0 ? 1920 : Screen.width, Screen.height == 0 ? 1080 : Screen.height, 16, RenderTextureFormat.ARGB32);
            m_camera.targetTexture = TargetTexture;
        }

        private void OnDestroy()
        {
            if (TargetTexture)
			{
                Destroy(TargetTexture);
			}
			// Only cleared when the cached instance is this one.
			if (s_singleton == this)
            {
                s_singleton = null;
            }
        }

        private void OnPreCull()
        {
            Camera cam = Camera.main;
			if (cam)
			{
				m_camera.transform.position = cam.transform.position;
				// Dividing by the main camera's viewport height keeps the world units per pixel
				// equal to what the main camera shows.
				m_camera.orthographicSize = cam.orthographicSize / cam.rect.size.y;
			}
        }
    }
}
