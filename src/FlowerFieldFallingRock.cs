/*
 * Presents a falling-rock obstacle driven by MovingObstacle. Initialize resets the Spine body,
 * drops a shadow to the landing height and starts fading it in, and Run completes that fade over
 * 0.2 s. As the fall advances, progress scales the shadow and rotates the body. End shakes the
 * camera when the player is near, swaps the fall sound for the impact sound and plays the
 * explosion clip. When that clip completes, the obstacle disables itself.
 */
using Pankapu.Helper;
using Spine.Unity;
using UnityEngine;

namespace Pankapu
{
    public class FlowerFieldFallingRock : MovingObstacle
    {
        public SkeletonAnimation Body;
        public Transform Shadow;
        public SpriteRenderer ShadowRenderer;
        [Header("Sounds")]
        public FMODUnity.StudioEventEmitter FallEmitter;
        public FMODUnity.StudioEventEmitter ImpactEmitter;

        private Vector3 m_initialScale;

        private bool m_spawnShadowTimerEnabled;
        private float m_spawnShadowTimer;
        private const float m_spawnShadowTimerDuration = 0.2f;
        private float m_spawnShadowTargetAlpha;
        private Transform m_bodyTransform;

        private const string ANIMATION_NAME_STATIC = "static";
        private const string ANIMATION_NAME_EXPLOSION = "explosion";

        protected override void Awake()
        {
            base.Awake();
            // Shadow scale is captured once, and progress always scales from it, so repeated falls
            // don't compound.
            m_initialScale = Shadow.localScale;
            m_bodyTransform = Body.GetComponent<Transform>();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Body = null;
            Shadow = null;
            ShadowRenderer = null;
            FallEmitter = null;
            ImpactEmitter = null;
            m_bodyTransform = null;
        }

        public override void Initialize(float alreadyElapsedTime)
        {
            base.Initialize(alreadyElapsedTime);

            // Skips the reset when the Spine state does not exist yet.
            if (Body.state != null)
            {
                Body.state.SetAnimation(0, ANIMATION_NAME_STATIC, false);
            }

            Shadow.position = new Vector3(Shadow.position.x, EndPosition.y, Shadow.position.z);
            Shadow.gameObject.SetActive(true);
            // The authored alpha is kept as the fade target before the alpha is zeroed, so an
            // authored 0.6 fades from 0 up to 0.6.
            m_spawnShadowTargetAlpha = ShadowRenderer.color.a;
            ShadowRenderer.color = new Color(ShadowRenderer.color.r, ShadowRenderer.color.g, ShadowRenderer.color.b, 0f);
            m_spawnShadowTimerEnabled = true;
            // Starts from the already elapsed time so a late start stays in step: 0.1 s elapsed
            // makes the shadow begin half faded.
            m_spawnShadowTimer = alreadyElapsedTime;

            FallEmitter.Play();
        }

        public override void Run()
        {
            base.Run();

            if (m_spawnShadowTimerEnabled)
            {
                m_spawnShadowTimer += Time.deltaTime;
                // Alpha is min(1, timer / 0.2) times the target, so 0.05 s into the fade with a
                // 0.6 target gives 0.15.
                ShadowRenderer.color = new Color(ShadowRenderer.color.r, ShadowRenderer.color.g, ShadowRenderer.color.b, Mathf.Min(1f, m_spawnShadowTimer / m_spawnShadowTimerDuration) * m_spawnShadowTargetAlpha);

                if (m_spawnShadowTimer > m_spawnShadowTimerDuration)
                {
                    m_spawnShadowTimerEnabled = false;
                }
            }
        }

        protected override void progress(float p)
        {
            base.progress(p);

            // The shadow never drops below 60% of its initial scale and reaches full size at p =
            // 1; p = 0.3 still gives 0.6.
            float shadowProgress = Mathf.Max(0.6f, p);
            Shadow.localScale = m_initialScale * shadowProgress;
            // Pinned to the landing height on every step, keeping whatever x the shadow currently
            // has.
            Shadow.position = new Vector3(Shadow.position.x, EndPosition.y, Shadow.position.z);

            // The body turns from -90° at p = 0 to 0° at p = 1, for example -45° halfway.
            m_bodyTransform.eulerAngles = new Vector3(0, 0, -90f + (90f * p));
        }

        protected override void End()
        {
            base.End();

            // Shake strength falls linearly to zero at 15 units. At 6 units, 1 - 6/15 = 0.6, and
            // multiplying by the 0.2 shadow-fade constant gives a vertical amplitude of 0.12.
            float distance = Vector2.Distance(Player.Singleton.Position, Position);
            if(distance < 15f)
            {
                float feeling = 1f - distance / 15f;
                GameManager.Singleton.MainCamera.ShakeShakeShake(new Vector2(0f, feeling * m_spawnShadowTimerDuration), 0.15f);
            }
            FallEmitter.Stop();
            ImpactEmitter.Play();

            m_bodyTransform.eulerAngles = new Vector3(0, 0, 0);
            Body.state.SetAnimation(0, ANIMATION_NAME_EXPLOSION, false);
            // The handler unsubscribes on the first completion, so each End leads to exactly one
            // disable.
            Body.state.Complete += onBodyAnimationCompleteEventHandler;
            Shadow.gameObject.SetActive(false);
        }

        private void onBodyAnimationCompleteEventHandler(Spine.TrackEntry trackEntry)
        {
            Body.state.Complete -= onBodyAnimationCompleteEventHandler;
            disable();
        }
    }
}
