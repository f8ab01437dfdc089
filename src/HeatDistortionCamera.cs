/*
 * Renders a second camera into a screen-sized render texture, which HeatDistortionEffect reads as
 * _SecondTex. Before each cull it copies the main camera's position and size. Enabling or
 * disabling it toggles the first HeatDistortionEffect found in the scene. Singleton looks the
 * instance up lazily, and OnDestroy clears it so a later lookup searches again.
 */
using UnityEngine;

namespace Pankapu
{
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class HeatDistortionCamera : MonoBehaviour
    {
        public RenderTexture TargetTexture { get; private set; }

        private Camera m_camera;

        protected static HeatDistortionCamera s_singleton;
        public static HeatDistortionCamera Singleton
        {
            get
            {
                if (s_singleton == null)
                {
                    s_singleton = (HeatDistortionCamera)GameObject.FindObjectOfType(typeof(HeatDistortionCamera));
                }
                return s_singleton;
            }
        }

        public void Awake()
        {
            m_camera = GetComponent<Camera>();
            // The texture size is read from the screen once, in Awake, and a 16-bit depth buffer
            // is attached.
            TargetTexture = new RenderTexture(Screen.width, Screen.height, 16, RenderTextureFormat.ARGB32);
            m_camera.targetTexture = TargetTexture;
        }

        void OnEnable()
        {
            HeatDistortionEffect effect = (HeatDistortionEffect)FindObjectOfType(typeof(HeatDistortionEffect));
            if (effect)
            {
                effect.enabled = true;
            }
        }

        void OnDisable()
        {
            HeatDistortionEffect effect = (HeatDistortionEffect)FindObjectOfType(typeof(HeatDistortionEffect));
            if (effect)
            {
                effect.enabled = false;
            }
        }

        void OnDestroy()
        {
            if (TargetTexture)
            {
                Destroy(TargetTexture);
                TargetTexture = null;
            }

            if(s_singleton == this)
            {
                s_singleton = null;
            }
        }

        void OnPreCull()
        {
            // Dividing by the main camera's viewport height makes this full-screen camera cover
            // what the main camera would show across the whole screen. For example, size 5 on a
            // viewport of height 0.5 gives size 10.
            Camera cameraMain = Camera.main;
            
            // Mise à jour de sa position
            m_camera.transform.position = cameraMain.transform.position;

            // Mise à jour de sa profondeur
            m_camera.orthographicSize = cameraMain.orthographicSize / cameraMain.rect.size.y;
        }
    }
}
