/*
 * Throwing weapon that aims a lobbed shot at the enemy target. At Validator priority it cancels
 * its own AttackStart when no arc can reach the target. That check computes the launch velocity
 * into m_projectileVelocity, which InitializeProjectile later hands to each projectile together
 * with Gravity. The validation must therefore run before InitializeProjectile, or projectiles get
 * the velocity from the previous check.
 */
using UnityEngine;
using Pankapu;

namespace Pankapu
{
    public class UpakiShooterWeapon : ThrowingWeapon
    {
        #region Attributes

        #region Protected

        /// <summary>
        /// Last velocity solved by computeVelocity; it is read by InitializeProjectile.
        /// </summary>
        private Vector2 m_projectileVelocity;

        #endregion

        #region Public

        public GameObject AttackStartFX;

        /// <summary>
        /// Negative means downward. The same value is used for the aim solution and for the
        /// projectile's flight.
        /// </summary>
        public float Gravity = -25f;
        /// <summary>
        /// The max height of the projectile
        /// </summary>
        public float ThrowHeight = 2f;
        /// <summary>
        /// X velocity cap
        /// </summary>
        public float MaxProjectileVelocity = 12f;

        #endregion

        public UpakiShooterWeapon()
        {
        }

        #endregion

        #region General Methods

        protected override void OnDestroy()
        {
            base.OnDestroy();

            AttackStartFX = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Validator, OnAttackStartEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Validator, OnAttackStartEventHandler);
        }

        private void OnAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent attackEvent = args.Event as AttackStartEvent;

            // Only this weapon's own attacks are validated.
            if (attackEvent.Weapon == this && !isTargetReachable())
            {
                attackEvent.IsCancelled = true;
            }
        }

        /// <summary>
        /// The null check short-circuits before computeVelocity dereferences EnemyTarget.
        /// </summary>
        private bool isTargetReachable()
        {
            // Check if target spawned and compute velocity
            return InSceneSingleton<GameManager>.Singleton.EnemyTarget != null && computeVelocity(ref m_projectileVelocity);
        }

        private bool computeVelocity(ref Vector2 velocity)
        {
            // The vertical speed is chosen so the arc peaks ThrowHeight above the launch: v =
            // sqrt(2 * h * -g). For example, h = 2 and g = -25 give 10.
            Vector2 _projectileVelocity = new Vector2(0f, Mathf.Sqrt(2f * ThrowHeight * -Gravity));
            float _hitHeight = InSceneSingleton<GameManager>.Singleton.EnemyTarget.MainWeaponHitCollider.Bounds.center.y - transform.position.y;

            // Solves vy*t + g*t^2/2 = hitHeight. With vy 10 and g -25, a target 3 units up gives
            // 100 - 150 < 0, so it is unreachable.
            float _sqrtContent = _projectileVelocity.y * _projectileVelocity.y + 2f * Gravity * _hitHeight;
            if (_sqrtContent >= 0f)
            {
                float _sqrt = Mathf.Sqrt(_sqrtContent);

                // Get t values
                float _t1 = (-_projectileVelocity.y + _sqrt) / Gravity;
                float _t2 = (-_projectileVelocity.y - _sqrt) / Gravity;

                float _t;
                // Both roots are positive when the target is above the launch but below the peak,
                // and the earlier, rising crossing wins. For example, hitHeight 1 gives 0.117 and
                // 0.683, so 0.117 is used. A target 1 below gives t1 -0.09 and t2 0.89, so 0.89 is
                // used.
                if (_t1 > 0f && _t2 > 0f)
                {
                    _t = Mathf.Min(_t1, _t2);
                }
                else if (_t1 > 0f)
                {
                    _t = _t1;
                }
                else
                {
                    _t = _t2;
                }

                // Get x velocity
                _projectileVelocity.x = (InSceneSingleton<GameManager>.Singleton.EnemyTarget.MainWeaponHitCollider.Bounds.center.x - transform.position.x) / _t;
                // x = dx / t, capped to MaxProjectileVelocity while keeping its sign. For example,
                // dx 20 and t 0.89 give about 22.5, which becomes 12.
                if (Mathf.Abs(_projectileVelocity.x) > MaxProjectileVelocity)
                {
                    _projectileVelocity.x = Mathf.Sign(_projectileVelocity.x) * MaxProjectileVelocity;
                }
                // Written only on success; when unreachable, the ref keeps its previous value.
                velocity = _projectileVelocity;

                return true;
            }
            else
            {
                return false;
            }
        }

        public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
        {
            // The attack fx is activated for each projectile initialized.
            AttackStartFX.SetActive(true);

            UpakiShooterProjectile _projectile = projectile as UpakiShooterProjectile;
            // Each projectile starts at the weapon's position, with the velocity from the last
            // successful check.
            _projectile.transform.position = transform.position;
            _projectile.Gravity = Gravity;
            _projectile.Velocity = m_projectileVelocity;
        }

        #endregion
    }
}
