/*
 * Renders a secondary camera into a screen-sized render texture that DarkenEffect samples as
 * _DarkenTexture. Before each cull it copies the main camera's position and matches its
 * orthographic size. Enabling or disabling this component also enables or disables the first
 * DarkenEffect found. The static Singleton looks the instance up lazily and is cleared when that
 * instance is destroyed.
 */
using UnityEngine;

namespace Pankapu
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(Camera))]
	public class DarkenCamera : MonoBehaviour
    {
        public RenderTexture TargetTexture { get; private set; }
        private Camera m_camera;

        #region Singleton.

        protected static DarkenCamera s_singleton;
        public static DarkenCamera Singleton
        {
            get
            {
                if (s_singleton == null)
                {
                    s_singleton = FindObjectOfType<DarkenCamera>();
                }
                return s_singleton;
            }
        }

        #endregion

        public void Awake()
        {
            m_camera = GetComponent<Camera>();
            // Sized to the screen once in Awake with a 16-bit depth buffer; it is not resized
            // afterwards.
            TargetTexture = new RenderTexture(Screen.width, Screen.height, 16, RenderTextureFormat.ARGB32);
            m_camera.targetTexture = TargetTexture;
        }

        private void OnEnable()
        {
            var effect = FindObjectOfType<DarkenEffect>();
            if (effect)
            {
                effect.enabled = true;
            }
        }

        private void OnDisable()
        {
            var effect = FindObjectOfType<DarkenEffect>();
            if (effect)
            {
                effect.enabled = false;
            }
        }

        private void OnDestroy()
        {
            if (TargetTexture)
			{
                Destroy(TargetTexture);
			}
			// Only cleared when the cached instance is this one, so destroying another copy leaves
			// the cache intact.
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
                transform.position = cam.transform.position;
                // Dividing by the main camera's viewport height makes the full texture show the
                // same world units per pixel. Example: size 5 on a viewport half the screen tall
                // gives size 10.
                m_camera.orthographicSize = cam.orthographicSize / cam.rect.size.y;
            }
        }
    }
}
