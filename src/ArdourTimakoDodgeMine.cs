/*
 * Mine dropped during a dodge. It snaps to the ground when initialized, arms after
 * DelayBeforeActivation, stays activated for AttackDuration, then ends its attack. One timer,
 * m_timer, measures both phases and is reset on activation. The impact stops movement, shakes the
 * camera, hides both bodies and shows the explosion. The explosion's Disabled event then disables
 * the mine. Forward chooses which body is shown.
 */
using UnityEngine;

namespace Pankapu
{
    public class ArdourTimakoDodgeMine : GravityProjectile
    {
        #region Fields
        public float DelayBeforeActivation = 3f;
        public float AttackDuration = 0.1f;

        public GameObject ForwardBody;
        public GameObject BackwardBody;
        public AnimatorController Explosion;

        private float m_timer;
        #endregion

        #region Properties
        public bool Forward { get; set; }
        #endregion

        #region MonoBehaviourMessages
        protected override void Awake()
        {
            base.Awake();

            Explosion.Disabled += onExplosionDisabledEventHandler;
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();

            ForwardBody = null;
            BackwardBody = null;

            if (Explosion)
            {
                Explosion.Disabled -= onExplosionDisabledEventHandler;
            }
            Explosion = null;
        }
        #endregion

        #region AbstractElementMessages
        public override void Initialize()
        {
            base.Initialize();

            // Detection is turned on again here because impactImpl turns it off.
            this.GravityBehaviour.VerticalDetection = true;
            this.GravityBehaviour.HorizontalDetection = true;

            // Forward is read here, so it has to be set before Initialize runs.
            ForwardBody.SetActive(Forward);
            BackwardBody.SetActive(!Forward);

            m_timer = 0f;

            // Drops any earlier ground link before warping onto the ground below.
            ClearGround();

            GravityBehaviour.WarpToGround();
        }
        #endregion

        #region PankapuElementMessages
        public override void RunImpl(float deltaTime)
        {
            if (IsAttacking == true)
            {
                m_timer += deltaTime;

                if (IsActivated == false)
                {
                    // Uses a strict comparison on accumulated time. With the defaults, the mine
                    // activates just after 3 seconds and ends just after another 0.1 seconds.
                    if (m_timer > DelayBeforeActivation)
                    {
                        Activate(0f);

                        m_timer = 0f;
                    }
                }
                else
                {
                    if (m_timer > AttackDuration)
                    {
                        EndAttack(false);
                    }
                }
            }
        }
        #endregion

        #region Projectile
        protected override void impactImpl()
        {
            MovementEnabled = false;

            // Takes a shake action from the pool: amount (1, 1) for 0.25 seconds on the main
            // camera.
            CameraShakeAction cameraShake = ActionPool<CameraShakeAction>.GetAction();
            cameraShake.Target = InSceneSingleton<GameManager>.Singleton.MainCamera;
            cameraShake.Amount = Vector2.one;
            cameraShake.Duration = 0.25f;
            cameraShake.Start();

            ForwardBody.SetActive(false);
            BackwardBody.SetActive(false);
            Explosion.gameObject.SetActive(true);
            ClearGround();

            // With detection off, the exploding mine no longer collides while its explosion plays.
            this.GravityBehaviour.VerticalDetection = false;
            this.GravityBehaviour.HorizontalDetection = false;
        }
        #endregion

        #region EventHandler
        private void onExplosionDisabledEventHandler(object sender, System.EventArgs e)
        {
            disable();
        }
        #endregion
    }
}
