/*
 * Arrow projectile that flies straight along its z rotation at Speed, mirrors that heading when
 * sent back, and on impact either vanishes or plays an impact effect. The heading lives only in
 * the transform's z angle: the thrower writes it and sendBackImpl rewrites it. Falling below the
 * bottom of the camera view sets m_out and ends the attack, so impactImpl then just deactivates
 * the arrow. Otherwise the arrow is hidden, the impact FX is shown, and when the FX disables
 * itself, end runs if StopAfterImpactFX allows it.
 */
using UnityEngine;

namespace Pankapu
{
    public class ArdourSpecialAirBowProjectile : Projectile
    {
        #region Fields
        public SpriteRenderer ArrowRenderer;
        public AnimatorController ImpactFX;
        #endregion

        #region Properties
        public float Speed { get; set; }

        /// <summary>
        /// Virtual so a subclass can hold back the end while its own effects are still running.
        /// </summary>
        public virtual bool StopAfterImpactFX
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region MonoBehaviourMessages
        protected override void Awake()
        {
            base.Awake();

            // Subscribed once in Awake and removed in OnDestroy, so the handler stays attached
            // across activations.
            ImpactFX.Disabled += OnImpactFXDisabledEventHandler;
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();

            ArrowRenderer = null;

            if (ImpactFX)
            {
                ImpactFX.Disabled -= OnImpactFXDisabledEventHandler;
            }

            ImpactFX = null;
        }
        #endregion

        #region AbstractElementMessages
        public override void Initialize()
        {
            base.Initialize();

            // Shows the renderer again after a previous impact hid it.
            ArrowRenderer.enabled = true;
        }
        #endregion

        #region PankapuElementMessages
        public override void RunImpl(float deltaTime)
        {
            if (this.IsAttacking == true)
            {
                float rotInRad = CachedTransform.eulerAngles.z * Mathf.Deg2Rad;
                Vector3 forward = new Vector3(Mathf.Cos(rotInRad), Mathf.Sin(rotInRad), 0f);

                // The forward vector is rebuilt from the z angle. For example, 90 degrees gives
                // (0, 1, 0), so the arrow moves straight up.
                Position += forward * Speed * deltaTime;

                // The bottom of the view is the camera's y minus its orthographic half-height. For
                // example, a camera at y 10 with size 5 gives 5. The size is read from
                // Camera.main, but the position comes from the GameManager camera.
                float cameraSize = Camera.main.orthographicSize;
                float limitY = InSceneSingleton<GameManager>.Singleton.MainCamera.Position.y;

                if (Position.y < limitY - cameraSize)
                {
                    m_out = true;
                    EndAttack(false);
                }
            }
        }
        #endregion

        #region Projectile
        protected override void sendBackImpl(Vector3 normal)
        {
            float rotInRad = CachedTransform.eulerAngles.z * Mathf.Deg2Rad;
            Vector3 forward = new Vector3(Mathf.Cos(rotInRad), Mathf.Sin(rotInRad), 0f);

            // Reflection d - 2(d·n)n, which assumes that normal has unit length. For example,
            // forward (0.707, -0.707) against normal (0, 1) becomes (0.707, 0.707), which is 45
            // degrees.
            Vector3 newForward = forward - 2 * Vector3.Dot(forward, normal) * normal;

            CachedTransform.eulerAngles = new Vector3(CachedTransform.eulerAngles.x, CachedTransform.eulerAngles.y, Mathf.Atan2(newForward.y, newForward.x) * Mathf.Rad2Deg);
        }
        protected override void impactImpl()
        {
            // The out-of-view path skips the impact FX, and it clears the flag so the next flight
            // starts normally.
            if (m_out == true)
            {
                gameObject.SetActive(false);
                m_out = false;
            }
            else
            {
                ArrowRenderer.enabled = false;
                ImpactFX.gameObject.SetActive(true);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Raised when the impact FX object deactivates.
        /// </summary>
        private void OnImpactFXDisabledEventHandler(object sender, System.EventArgs e)
        {
            if (StopAfterImpactFX == true)
            {
                end();
            }
        }
        protected virtual void end()
        {
            gameObject.SetActive(false);
        }
        #endregion

        #region Fields
        /// <summary>
        /// Set only when the arrow leaves the bottom of the view, and read and cleared in
        /// impactImpl.
        /// </summary>
        private bool m_out;
        #endregion
    }
}
