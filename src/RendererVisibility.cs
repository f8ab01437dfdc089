using UnityEngine;

namespace Pankapu
{
    /// <summary>
    /// Description: Use to indicate if a Unity Renderer is visible by the main camera. Be sure that the main camera is in the scene after Awake function call
    /// Require: A unity renderer
    /// </summary>
    [RequireComponent( typeof( Renderer ) )]
    public class RendererVisibility : GameElement
    {
        /// <summary>
        /// The current renderer we use to know if he is visible.
        /// </summary>
        private Renderer m_renderer;

        /// <summary>
        /// Set only in LateRun, so it holds last frame's result until the first late run.
        /// </summary>
        public bool IsVisibleByMainCamera { get; set; }

        protected override void Awake()
        {
            base.Awake();
            m_renderer = GetComponent<Renderer>();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            m_renderer = null;
        }

        public override bool HasLateRun
        {
            get { return true; }
        }

        /// <summary>
        /// Late run the renderer to know if he visible in the Main Camera.
        /// </summary>
        public override void LateRun()
        {
            base.LateRun();
            // Tests four corners of the bounds in the min.z plane; a renderer larger than the view
            // with all corners outside reads as not visible.
            Bounds bounds = m_renderer.bounds;
            Vector3 screenPoint = InSceneSingleton<GameManager>.Singleton.MainCamera.Camera.WorldToViewportPoint( bounds.min );
            // Viewport range 0 to 1 on both axes marks a point inside the camera view.
            if( screenPoint.x >= 0.0f && screenPoint.x <= 1.0f && screenPoint.y >= 0.0f && screenPoint.y <= 1.0f )
            {
                IsVisibleByMainCamera = true;
            }
            else
            {
                screenPoint = InSceneSingleton<GameManager>.Singleton.MainCamera.Camera.WorldToViewportPoint( bounds.max );
                if( screenPoint.x >= 0.0f && screenPoint.x <= 1.0f && screenPoint.y >= 0.0f && screenPoint.y <= 1.0f )
                {
                    IsVisibleByMainCamera = true;
                }
                else
                {
                    screenPoint = InSceneSingleton<GameManager>.Singleton.MainCamera.Camera.WorldToViewportPoint( new Vector3( bounds.min.x, bounds.max.y, bounds.min.z ) );
                    if( screenPoint.x >= 0.0f && screenPoint.x <= 1.0f && screenPoint.y >= 0.0f && screenPoint.y <= 1.0f )
                    {
                        IsVisibleByMainCamera = true;
                    }
                    else
                    {
                        screenPoint = InSceneSingleton<GameManager>.Singleton.MainCamera.Camera.WorldToViewportPoint( new Vector3( bounds.max.x, bounds.min.y, bounds.min.z ) );
                        if( screenPoint.x >= 0.0f && screenPoint.x <= 1.0f && screenPoint.y >= 0.0f && screenPoint.y <= 1.0f )
                        {
                            IsVisibleByMainCamera = true;
                        }
                        else
                        {
                            IsVisibleByMainCamera = false;
                        }
                    }
                }
            }
        }
    }
}
