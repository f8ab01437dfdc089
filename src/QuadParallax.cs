using UnityEngine;

namespace Pankapu
{
    /// <summary>
    /// Keeps a quad covering the view on looping axes and scrolls its texture offset to fake
    /// parallax; non-looping axes move the quad itself.
    /// </summary>
    [ExecuteInEditMode]
    public class QuadParallax : GameElement
    {
        #region Preset
        /// <summary>
        /// The number of pixels represented by the image used by one unit in the world.
        /// </summary>
        public float PixelsByUnit = 100.0f;
        #endregion // Preset

        #region Setup
        public Transform Transform;
        public Material Material;
        public Renderer Renderer;
        /// <summary>
        /// Material used to render the parallax.
        /// </summary>
        protected Material m_material;
        private Texture m_texture;

        /// <summary>
        /// The speed ratio in x and y axis.
        /// a ratio of 1 means the parallax move at the same speed as the camera.
        /// a ratio of 0 means the parallax doesn't move.
        /// If the background loop horizontally, the x value is useless.
        /// If the background loop vertically, the y value is useless.
        /// </summary>
        public Vector2 SpeedRatio = Vector2.one;
        /// <summary>
        /// Indicate if the parallax loop horizontally. If the parallax doesn't loop horizontally, x value of the SpeedRatio is used.
        /// </summary>
        public bool HorizontalLoop = true;
        /// <summary>
        /// Indicate if the parallax loop vertically. If the parallax doesn't loop vertically, y value of the SpeedRatio is used.
        /// </summary>
        public bool VerticalLoop = false;
        /// <summary>
        /// Indicate if parallax should be computed automatically.
        /// </summary>
        public bool AutoCompute = true;
        #endregion // Setup

        #region Initial Setup
        [Header( "Initial Setup" )]
        /// <summary>
        /// Texture offset of the texture at the initial setup.
        /// </summary>
        public Vector2 InitialTextureOffset = Vector2.zero;
        /// <summary>
        /// Camera position of the camera the initial setup.
        /// </summary>
        public Vector2 InitialCameraPosition = Vector2.zero;
        /// <summary>
        /// Camera size of the camera the initial setup.
        /// </summary>
        public Vector2 InitialCameraSize = new Vector2( 24.88889f, 14.0f );

        /// <summary>
        /// Update camera using its diagonal size instead of its width and the height.
        /// </summary>
        public bool UseCameraDiagonal = false;
        #endregion // Initial Setup

        #region Animate
        [Header( "Animate" )]
        /// <summary>
        /// Animated offset or not.
        /// </summary>
        public bool Animated = false;
        public Vector2 TextureOffsetSpeed = Vector2.one;
        /// <summary>
        /// Texture actual offset.
        /// </summary>
        private Vector2 m_textureOffset;
        #endregion // Animate

        #region Save data
        /// <summary>
        /// Transform of the main camera.
        /// </summary>
        private Transform m_mainCameraTransform;
        private Vector2 m_positionMulitplier;
        private Vector2 m_previousCameraPositionForTextureOffset;
        private Vector2 m_previousCameraSizeForTextureOffset;
        /// <summary>
        /// Save a reference of the camera position that is used to know if the parallax need to move.
        /// </summary>
        private Vector2 m_previousCameraPosition = Vector2.zero;
        #endregion // Save data

        protected override void Awake()
        {
            base.Awake();
            // Works on its own material copy so offset changes do not touch the shared asset; the
            // copy is destroyed in OnDestroy.
            m_material = new Material( Material );
            if( Application.isPlaying )
            {
                Material = null;
            }
            Renderer.material = m_material;
            m_texture = m_material.GetTexture( "_MainTex" );
            CacheManager.Singleton.AddItem( m_texture );
        }

        protected override void Start()
        {
            base.Start();
            Camera camera;
            Vector3 position;
            GetMainCamera( out camera, out position );

            m_previousCameraPosition = position;
            m_textureOffset = InitialTextureOffset;
            m_previousCameraPositionForTextureOffset = InitialCameraPosition;
            m_previousCameraSizeForTextureOffset = InitialCameraSize;
        }

        public void GetMainCamera( out Camera camera, out Vector3 position )
        {
            GameCamera gameCamera = m_gameManagerCached.MainCamera;
            camera = gameCamera.Camera;
            position = gameCamera.Position;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Destroy( m_material );
            m_material = null;
            m_texture = null;
        }

        public override bool HasLateRun
        {
            get { return true; }
        }

        public override void LateRun()
        {
            base.LateRun();
            Camera camera;
            Vector3 cameraPosition;
            GetMainCamera( out camera, out cameraPosition );
            updateDisplay( camera, cameraPosition );
        }

        /// <summary>
        /// Update the quad to display it correctly.
        /// </summary>
        void updateDisplay( Camera camera, Vector3 cameraPosition )
        {
            // Get camera size
            float height = camera.orthographicSize * 2.0f;
            float width = height * camera.aspect;

            if( UseCameraDiagonal )
            {
                // Both sides become the diagonal, so a rotated view stays covered; with a 16 by 9
                // view that is about 18.36 on each side.
                height = width = Mathf.Sqrt( height * height + width * width );
            }

            // Update scale
            Transform.localScale = new Vector3(
                HorizontalLoop ? width : m_texture.width / PixelsByUnit,
                VerticalLoop ? height : m_texture.height / PixelsByUnit );

            // Update position
            Transform.position = new Vector3(
                HorizontalLoop ? cameraPosition.x : Transform.position.x + (cameraPosition.x - m_previousCameraPosition.x) * SpeedRatio.x,
                VerticalLoop ? cameraPosition.y : Transform.position.y + (cameraPosition.y - m_previousCameraPosition.y) * SpeedRatio.y,
                Transform.position.z );


            // Texture repeats per quad: a 20-unit quad with a 1024-pixel texture at 100 pixels per
            // unit gives a scale of about 1.95.
            Vector2 currentTextureScale = new Vector2( Transform.localScale.x / (m_texture.width / PixelsByUnit), Transform.localScale.y / (m_texture.height / PixelsByUnit) );
            // Update texture
            if( AutoCompute )
            {
                if( HorizontalLoop )
                {
                    // Half the size change keeps the texture anchored when the view grows or
                    // shrinks, plus the scaled camera move, converted to UV units by dividing by
                    // world units per texture repeat.
                    m_textureOffset.x += 
                        ( (m_previousCameraSizeForTextureOffset.x - width) / 2.0f + (cameraPosition.x - m_previousCameraPositionForTextureOffset.x) * SpeedRatio.x )
                            / (width / currentTextureScale.x);
                }
                if( VerticalLoop )
                {
                    m_textureOffset.y +=
                        ( (m_previousCameraSizeForTextureOffset.y - height) / 2.0f + (cameraPosition.y - m_previousCameraPositionForTextureOffset.y) * SpeedRatio.y )
                            / (height / currentTextureScale.y);
                }
            }

            if( Animated )
            {
                m_textureOffset += TextureOffsetSpeed * Time.deltaTime;
            }

            m_material.SetTextureOffset( "_MainTex", m_textureOffset );
            m_material.SetTextureScale( "_MainTex", currentTextureScale );

            m_previousCameraPosition = cameraPosition;
            m_previousCameraPositionForTextureOffset = cameraPosition;
            // Saved so the next frame's offset works only with the change since this frame.
            m_previousCameraSizeForTextureOffset = new Vector2( width, height );
        }

        /// <summary>
        /// Update the parallax position.
        /// compute position can be used instead.
        /// </summary>
        /// <param name="offset">Offset to apply to the Parallax.</param>
        public void UpdateParallax( Vector2 offset )
        {
            Camera camera;
            Vector3 position;
            GetMainCamera( out camera, out position );

            Vector2 currentTextureScale = new Vector2( Transform.localScale.x / (m_texture.width / PixelsByUnit), Transform.localScale.y / (m_texture.height / PixelsByUnit) );

            float height = camera.orthographicSize * 2.0f;
            float width = height * camera.aspect;

            // Converts a world offset into UV using the current camera size, without moving the
            // quad.
            m_textureOffset.x += offset.x / (width / currentTextureScale.x);
            m_textureOffset.y += offset.y / (height / currentTextureScale.y);
            m_material.SetTextureOffset( "_MainTex", m_textureOffset );
        }
    }
}
