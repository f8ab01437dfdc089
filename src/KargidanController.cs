/*
 * Fires the Kardigan's weapon on a fixed timer while it is visible to the main camera. When
 * LookToTarget is set, it turns to face the enemy target every frame. While off camera, the timer
 * is held at AttackDelay minus 0.5, never below 0, so the first shot comes about half a second
 * after it appears.
 */
namespace Pankapu
{
    public class KargidanController : ActorController
    {
        public float AttackDelay = 2.5f;
        public bool LookToTarget = true;

        public RendererVisibility RendererVisibility;
        
        private float m_attackTimer;
        private Kardigan m_target;

        protected override void Awake()
        {
            base.Awake();

            this.m_target = this.Target as Kardigan;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.RendererVisibility = null;
            this.m_target = null;
        }

        protected override void initializeVars()
        {
            // With the default 2.5 the timer starts at 2.0, and a shot can fire once it exceeds
            // 2.5; a delay of 0.5 or less starts at 0.
            this.m_attackTimer = UnityEngine.Mathf.Max(0f, this.AttackDelay - .5f);
        }

        protected override void compute(float deltaTime)
        {
            if (this.RendererVisibility.IsVisibleByMainCamera)
            {
                this.m_attackTimer += deltaTime;
            }
            else
            {
                this.m_attackTimer = UnityEngine.Mathf.Max(0f, this.AttackDelay - .5f);
            }

            if (this.LookToTarget)
                this.LookingToTheRight = InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x > this.Position.x;

            if (this.m_attackTimer > this.AttackDelay)
            {
                // Fires only when the target lies on the side the actor faces, and Mathf.Sign
                // returns 1 for 0. Otherwise the timer keeps running, and the shot fires on the
                // first frame both signs match.
                if (UnityEngine.Mathf.Sign(InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x - this.Position.x) ==
                    UnityEngine.Mathf.Sign(this.Target.ForwardDirection.x))
                {
                    this.m_target.Weapon.Use();

                    // Later shots wait the full AttackDelay.
                    this.m_attackTimer = 0f;
                }
            }
        }
    }
}
