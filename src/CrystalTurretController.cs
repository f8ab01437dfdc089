/*
 * Decides when the crystal turret fires. After spawn it turns the animator's bone toward the
 * weapon's target every frame. When the weapon is idle and no cooldown runs, it uses the weapon if
 * the target is within AttackRadius and the renderer has been seen at least once. Each use starts
 * a cooldown whose length is drawn at random between AttackMinDelay and AttackMaxDelay.
 */
namespace Pankapu
{
	public class CrystalTurretController : ActorController
    {
        public float AttackRadius = 12f;
        public float AttackMinDelay = 1.2f;
        public float AttackMaxDelay = 1.5f;

        public UnityEngine.Renderer Renderer;
        public CrystalTurretAnimator Animator;

        private CrystalTurret m_target;
        /// <summary>
        /// Set true the first time the renderer is visible and never reset, so a turret that has
        /// been on screen can fire from off screen.
        /// </summary>
        private bool m_hasBeenVisible;

        /// <summary>
        /// Cooldown started after each Use; no new attack starts while it is enabled.
        /// </summary>
        private bool m_lastAttackTimerEnabled;
        private float m_lastAttackTimer;
        private float m_lastAttackTimerDuration;
        
        protected override void initializeVars()
        {
            this.m_hasBeenVisible = false;
            this.m_lastAttackTimerEnabled = false;
            this.m_lastAttackTimer = 0f;
            this.m_lastAttackTimerDuration = 0f;
        }

        protected override void Awake()
        {
            base.Awake();

            this.m_target = this.Target as CrystalTurret;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.Renderer = null;
            this.Animator = null;

            this.m_target = null;
        }

        protected override void compute(float deltaTime)
        {
            if (this.m_lastAttackTimerEnabled)
            {
                this.m_lastAttackTimer += deltaTime;

                // The cooldown ends on the first frame the summed time exceeds the drawn duration.
                if (this.m_lastAttackTimer > this.m_lastAttackTimerDuration)
                    this.m_lastAttackTimerEnabled = false;
            }

            if (this.Target.HasSpawned)
            {
                // Runs on every frame after spawn, including during attacks.
                this.Animator.GelatynLookToTheRight = this.m_target.Weapon.TargetPosition.x > this.Position.x;

                if (!this.m_target.Weapon.IsAttacking && !this.m_lastAttackTimerEnabled)
                {
                    float distance = UnityEngine.Vector3.Distance(this.m_target.Weapon.TargetPosition, this.Position);

                    // Visibility is only sampled while the weapon is idle and off cooldown.
                    if(this.Renderer.isVisible)
                        this.m_hasBeenVisible = true;

                    if (distance < this.AttackRadius && m_hasBeenVisible)
                    {
                        this.m_target.Weapon.Use();

                        this.m_lastAttackTimerEnabled = true;
                        this.m_lastAttackTimer = 0f;
                        // Float Random.Range includes both bounds, so with the defaults the next
                        // attack waits between 1.2 and 1.5 s after this Use.
                        this.m_lastAttackTimerDuration = UnityEngine.Random.Range(AttackMinDelay, AttackMaxDelay);
                    }
                }
            }
        }
    }
}
