/*
 * Decides each frame whether a Soush blocks, attacks or turns, from where the enemy target's main
 * weapon hit collider lies relative to two rectangles given in the Soush's local space. Once the
 * Soush has spawned, overlap with BlockRange starts a block and cancels any attack. Leaving the
 * range plays OK_block_end, and EndBlock is called only when the animator reports that this
 * animation finished. When the Soush is neither blocking nor attacking and the cooldown is off, a
 * suitably placed target triggers Weapon.Use followed by a random cooldown.
 */
namespace Pankapu
{
    public class SoushController : ActorController
    {
        // Public Vars
        public Soush Soush;
        public SoushAnimator Animator;
        public UnityEngine.Renderer Renderer;

        public bool TurnToTarget = true;
        /// <summary>
        /// Both rectangles are in local space and are converted to world space each frame.
        /// BlockRange defaults to a 2 by 2 box at the local origin.
        /// </summary>
        public UnityEngine.Rect BlockRange = new UnityEngine.Rect(0.0f, 0.0f, 2.0f, 2.0f);
        public UnityEngine.Rect WeaponRange = new UnityEngine.Rect(4.0f, 1.0f, 8.0f, 2.0f);
        /// <summary>
        /// After each attack the cooldown length is drawn from Random.Range(AttackMinDelay,
        /// AttackMaxDelay), in the same units as deltaTime; by default this is 1.2 to 1.5.
        /// </summary>
        public float AttackMinDelay = 1.2f;
        public float AttackMaxDelay = 1.5f;

        // Private Vars
        private bool m_blockEndStarted;
        /// <summary>
        /// While this flag is enabled, m_lastAttackTimer counts up toward m_lastAttackTimerDuration
        /// and no new attack can start.
        /// </summary>
        private bool m_lastAttackTimerEnabled;
        private float m_lastAttackTimer;
        private float m_lastAttackTimerDuration;

        // Init Methods
        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.Soush = null;
            this.Animator = null;
            this.Renderer = null;
        }
        protected override void initializeVars()
        {
            this.m_blockEndStarted = false;
            this.m_lastAttackTimerEnabled = false;
            this.m_lastAttackTimer = 0.0f;
            this.m_lastAttackTimerDuration = 0.0f;
        }

        // Events Handling
        protected override void OnEnable()
        {
            base.OnEnable();

            // The block only ends through this handler, so the subscription must be in place while
            // the controller runs.
            this.Animator.AnimationEnd += new Spine.AnimationState.TrackEntryDelegate(this.OnAnimationEndedEventHandler);
        }
        protected override void OnDisable()
        {
            base.OnDisable();

            this.Animator.AnimationEnd -= new Spine.AnimationState.TrackEntryDelegate(this.OnAnimationEndedEventHandler);
        }

        // Gameplay Methods
        protected override void compute(float deltaTime)
        {
            // The cooldown advances even before the Soush has spawned. It switches off once the
            // timer is strictly past the duration.
            if (this.m_lastAttackTimerEnabled)
            {
                this.m_lastAttackTimer += deltaTime;

                if (this.m_lastAttackTimer > this.m_lastAttackTimerDuration)
                    this.m_lastAttackTimerEnabled = false;
            }

            if (this.Soush.HasSpawned)
            {
                UnityEngine.Bounds hitColliderBounds = InSceneSingleton<GameManager>.Singleton.EnemyTarget.MainWeaponHitCollider.Bounds;
                // The bounds are turned into a Rect made from the min corner and the size, so they
                // can be tested against the converted ranges. For example, center (5,1) with size
                // (2,4) gives Rect(4,-1,2,4).
                UnityEngine.Rect hitColliderRect = new UnityEngine.Rect(                
                    hitColliderBounds.center.x - hitColliderBounds.size.x * 0.5f,
                    hitColliderBounds.center.y - hitColliderBounds.size.y * 0.5f,
                    hitColliderBounds.size.x,
                    hitColliderBounds.size.y
                );

                UnityEngine.Rect worldBlockRange = Pankapu.Helper.Math.ConvertFromLocalToWorldSpace(this.m_transform, this.BlockRange, true);
                bool isInBlockRange = worldBlockRange.Overlaps(hitColliderRect);

                // Entering block range cancels a running attack with EndAttack(false) and clears
                // the cooldown, so the Soush can attack as soon as the block is over.
                if (isInBlockRange && !this.Soush.IsBlocking)
                {
                    if (this.Soush.Weapon.IsAttacking)
                        this.Soush.Weapon.EndAttack(false);

                    this.m_lastAttackTimerEnabled = false;
                    this.Soush.StartBlock();
                }
                else if (!isInBlockRange && this.Soush.IsBlocking && !this.m_blockEndStarted)
                {
                    // IsBlocking stays true until the animation end calls EndBlock. If the target
                    // comes back during OK_block_end, the block still ends when the animation
                    // finishes, and the next frame starts a new one.
                    this.m_blockEndStarted = true;
                    this.Animator.PlayAnimation("OK_block_end");
                }

                if (!this.Soush.Weapon.IsAttacking && !this.Soush.IsBlocking && !this.m_lastAttackTimerEnabled)
                {
                    UnityEngine.Rect worldWeaponRange = Pankapu.Helper.Math.ConvertFromLocalToWorldSpace(this.m_transform, this.WeaponRange, true);

                    // An attack fires if the renderer is visible and the bottom or top edge of the
                    // target rect lies strictly inside the weapon range's vertical span, whatever
                    // the horizontal distance, or if the rects overlap. For example, with a weapon
                    // span of y 1..3 and a target span of y 2.5..4.5, min.y 2.5 lies inside, so a
                    // visible Soush fires.
                    if (
                        (this.Renderer.isVisible && (hitColliderRect.min.y < worldWeaponRange.max.y && hitColliderRect.min.y > worldWeaponRange.min.y || hitColliderRect.max.y < worldWeaponRange.max.y && hitColliderRect.max.y > worldWeaponRange.min.y))
                        || worldWeaponRange.Overlaps(hitColliderRect)
                    )
                    {
                        this.Soush.Weapon.Use();
                        this.m_lastAttackTimerEnabled = true;
                        this.m_lastAttackTimer = 0.0f;
                        this.m_lastAttackTimerDuration = UnityEngine.Random.Range(this.AttackMinDelay, this.AttackMaxDelay);
                    }

                    if (this.TurnToTarget && !this.Soush.IsBlocking || (this.Soush.IsBlocking && !isInBlockRange))
                    {
                        // Here IsBlocking is false, so the Soush turns only when TurnToTarget is
                        // set and the target's x lies on the side it is not facing.
                        if ((InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x < this.Position.x && this.LookingToTheRight)
                            || (InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x > this.Position.x && !this.LookingToTheRight)
                        )
                        {
                            this.Soush.SetOrientation(!this.LookingToTheRight);
                        }
                    }
                }
            }
        }

        // Animation Methods
        void OnAnimationEndedEventHandler(Spine.TrackEntry trackEntry)
        {
            // Calling EndBlock here, instead of when the target leaves range, keeps IsBlocking
            // true for the whole OK_block_end animation.
            if(trackEntry.Animation.Name == "OK_block_end")
            {
                this.m_blockEndStarted = false;
                this.Soush.EndBlock();
            }
        }
    }
}
