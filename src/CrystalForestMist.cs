/*
 * Stretches a mist quad across the main camera's view and scrolls its texture for drift and
 * parallax. Start caches the material's texture, records the camera position and view size, sets a
 * vertical colour gradient on the mesh and draws once. LateRun then calls updateDisplay every
 * frame, which works from the change in camera position and view width since the previous call.
 * Reset fills in the references and turns off shadows and light probes when the component is added
 * in the editor.
 */
using UnityEngine;

namespace Pankapu
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
	public class CrystalForestMist : GameElement
	{
		public Transform MistTransform;
		public MeshRenderer Renderer;
		public MeshFilter MeshFilter;
		public float PixelsByUnit = 100f;
		public Vector2 TextureOffsetSpeed = new Vector2(0.02f, -0.02f);
		public Vector2 ParallaxSpeedRatio = new Vector2(0.3f, 0.65f);
		public Color TopColor = new Color(1f, 1f, 1f, 0f);
		public Color BottomColor = new Color(1f, 1f, 1f, 0.25f);

		private Vector3 m_previousCameraPosition;
		private Vector2 m_previousCameraSize;
		private Vector2 m_textureOffset = Vector2.zero;
		private Texture m_texture;

        #region Unity methods.

        private void Reset()
		{
			MistTransform = transform;
			Renderer = GetComponent<MeshRenderer>();

			Renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			Renderer.receiveShadows = false;
			Renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;

			MeshFilter = GetComponent<MeshFilter>();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			MistTransform = null;
			Renderer = null;
			MeshFilter = null;
			m_texture = null;
		}

		protected override void Start()
		{
			base.Start();

			Renderer.enabled = true;

			Camera camera;
			Vector3 cameraPosition;
			GetMainCamera(out camera, out cameraPosition);

			m_texture = Renderer.material.mainTexture;
            m_previousCameraPosition = cameraPosition;
            var height = camera.orthographicSize * 2f;
            var width = height * camera.aspect;
            m_previousCameraSize = new Vector2(width, height);

            // Reading MeshFilter.mesh gives this object its own mesh instance, so the colour
            // change does not affect other users of the shared mesh.
            var mf = MeshFilter.mesh;
            // Unity requires one colour per vertex, so the mesh must have exactly four vertices;
            // colours alternate between BottomColor and TopColor.
            mf.colors = new Color[] { BottomColor, TopColor, BottomColor, TopColor };

            updateDisplay(camera, cameraPosition);
        }

        public override bool HasLateRun
        {
            get
            {
                return true;
            }
        }

        public override void LateRun()
        {
            base.LateRun();

			Camera camera;
            Vector3 cameraPosition;
            GetMainCamera(out camera, out cameraPosition);

            updateDisplay(camera, cameraPosition);
        }

        #endregion

        private void updateDisplay(Camera camera, Vector3 cameraPosition)
        {
			var height = camera.orthographicSize * 2f;
            var width = height * camera.aspect;
            var delta = cameraPosition - m_previousCameraPosition;

            // X follows the camera exactly, while Y moves by a fraction of the camera's vertical
            // movement. Example: with ratio 0.65, a camera rise of 1 unit raises the mist 0.65.
            MistTransform.position = new Vector3(cameraPosition.x, MistTransform.position.y + delta.y * ParallaxSpeedRatio.y, MistTransform.position.z);
            MistTransform.localScale = new Vector3(camera.orthographicSize * camera.aspect * 2f, MistTransform.localScale.y, MistTransform.localScale.z);

			// scale.x is the number of texture repeats across the view. Example: a 19.2-unit wide
			// view with a 960-pixel texture at 100 pixels per unit (9.6 units) gives 2 repeats.
			var scale = new Vector2(MistTransform.localScale.x / (m_texture.width / PixelsByUnit), 1f);
            m_textureOffset += TextureOffsetSpeed * Time.deltaTime;
			// Adds half the change in view width, so zooming keeps the texture centred, plus the
			// parallax share of the camera's horizontal move, converted to UV by dividing by the
			// world width of one repeat. Example: a move of 1 unit at ratio 0.3 with 9.6 units per
			// repeat adds about 0.031.
			m_textureOffset.x += ((m_previousCameraSize.x - width) / 2f + delta.x * ParallaxSpeedRatio.x) / (width / scale.x);
			
			Renderer.material.SetTextureOffset("_MainTex", m_textureOffset);
            Renderer.material.SetTextureScale("_MainTex", scale);

            // Stored for the next call's deltas.
            m_previousCameraPosition = cameraPosition;
            m_previousCameraSize = new Vector2(width, height);
        }

        public void GetMainCamera(out Camera camera, out Vector3 position)
        {
            var mainCamera = InSceneSingleton<GameManager>.Singleton.MainCamera;
            camera = mainCamera.Camera;
            position = mainCamera.Position;
        }
    }
}
