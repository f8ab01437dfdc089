/*
 * Runs the per-frame AI of an ItopianBall. It attacks the enemy target when the target overlaps
 * WeaponCollider; otherwise it keeps rolling and plays a scan whenever moving would turn it
 * around. The turn is held back: the new facing is stored, the old one restored, and the scan
 * stops movement. After the scan ends, movement restarts, and the next moving frame applies the
 * stored facing and speed sign.
 */
using UnityEngine;

namespace Pankapu
{
    public class ItopianBallController : RunnerBasicController<ItopianBall>
    {
        public ItopianBallAnimator Animator;

        public BoxCollider2D WeaponCollider;

        public float AttackDelay = 0.7f;

        private ItopianBall m_target;

        private float m_attackTimer;

        private bool m_hasPlayedScan;

        private bool m_scanLookingToTheRight;

        protected override void Awake()
        {
            base.Awake();
            m_target = (ItopianBall)Target;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Animator = null;
            WeaponCollider = null;
            m_target = null;
        }

        protected override void initializeVars()
        {
            // Starts at infinity so the first overlap attacks at once; infinity plus deltaTime
            // stays above AttackDelay.
            m_attackTimer = float.PositiveInfinity;
        }

        protected override void compute(float deltaTime)
        {
            if (!Actor.IsDizzy)
            {
                m_attackTimer += deltaTime;
                if (!Actor.Weapon.IsAttacking)
                {
                    if (InSceneSingleton<GameManager>.Singleton.EnemyTarget.IsInGame && InSceneSingleton<GameManager>.Singleton.EnemyTarget.IsTouchingWeaponHitCollider(WeaponCollider))
                    {
                        // Example: with AttackDelay 0.7, an attack at t=0 resets the timer, and a
                        // target still in range is attacked again only after more than 0.7 s has
                        // accumulated.
                        if (m_attackTimer > AttackDelay)
                        {
                            Actor.EndMovement();
                            Actor.Weapon.Use();
                            m_attackTimer = 0f;
                        }
                    }
                    else if (!m_target.IsMoving && !Animator.IsPlayingScan)
                    {
                        m_target.StartMovement();
                    }
                }
                if (Actor.IsMoving)
                {
                    if (m_hasPlayedScan)
                    {
                        LookingToTheRight = m_scanLookingToTheRight;
                        m_hasPlayedScan = false;
                        // The speed sign follows facing: right gives 1, left gives -1.
                        Behaviour.SpeedFactor = ((!LookingToTheRight) ? (-1f) : 1f);
                    }
                    else
                    {
                        // Move may flip LookingToTheRight, and comparing with the saved value
                        // detects that turn.
                        bool lookingToTheRight = LookingToTheRight;
                        Move();
                        if (lookingToTheRight != LookingToTheRight)
                        {
                            m_scanLookingToTheRight = LookingToTheRight;
                            m_hasPlayedScan = true;
                            LookingToTheRight = lookingToTheRight;
                            Animator.PlayScan();
                        }
                        if (Animator.IsPlayingScan)
                        {
                            Actor.EndMovement();
                        }
                    }
                }
            }
        }
    }
}
