/*
 * Weapon that lobs a GelaflorProjectile at the enemy target. Its attack start handler, at
 * Validator priority, solves for a launch velocity and cancels the attack when none exists. The
 * solved velocity is kept in m_projectileVelocity. The "colliderActive" Spine event then throws a
 * projectile, which InitializeProjectile places at the weapon with that velocity and Gravity, so
 * the solve must run before the throw.
 */
using UnityEngine;
using Spine;

namespace Pankapu
{
    public class GelaflorThrowingWeapon : ThrowingWeapon
    {
        public GameObject AttackStartFX;
        /// <summary>
        /// Gravity must be negative for the square root and time solution below. ThrowHeight is the
        /// height of the arc's peak above the weapon.
        /// </summary>
        public float Gravity = -25f;
        public float ThrowHeight = 2f;
        public float MaxProjectileVelocity = 12f;
        private Vector2 m_projectileVelocity;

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

        void OnAttackStartEventHandler(PankapuEventArgs args)
        {
            AttackStartEvent e = args.Event as AttackStartEvent;
            if(e.Weapon == this)
            {
                if (!isTargetReachable())
                {
                    e.IsCancelled = true;
                    return;
                }
            }
        }

        bool isTargetReachable()
        {
            if (InSceneSingleton<GameManager>.Singleton.EnemyTarget != null && computeVelocity(ref m_projectileVelocity))
            {
                return true;
            }
            return false;
        }

        bool computeVelocity(ref Vector2 velocity)
        {
            // The launch speed that just reaches ThrowHeight is v = sqrt(2·h·(-g)); the defaults
            // give sqrt(2·2·25) = 10.
            Vector2 originVelocity = new Vector2(0, Mathf.Sqrt(2f * ThrowHeight * -Gravity));
            float deltaY = InSceneSingleton<GameManager>.Singleton.EnemyTarget.MainWeaponHitCollider.Bounds.center.y - transform.position.y;

            // Solves v·t + g·t²/2 = deltaY. A negative discriminant means the target is above the
            // peak: with v = 10 and g = -25, any deltaY above 2 fails.
            float squareRoot = originVelocity.y * originVelocity.y + 2 * Gravity * deltaY;
            if(squareRoot >= 0)
            {
                float root1 = Mathf.Sqrt(squareRoot);
                // These are the roots of (g/2)t² + v·t - deltaY = 0. For a target level with the
                // weapon (deltaY = 0), t1 = 0 and t2 = 0.8.
                float t1 = (-originVelocity.y + root1) / Gravity;
                float t2 = (-originVelocity.y - root1) / Gravity;
                float totalT;

                // With negative gravity, t2 is always positive. t1 is positive only for a target
                // above the weapon, and then the earlier, rising crossing is chosen. For a level
                // target, t1 = 0 fails the test, and t2 = 0.8 is used.
                if (t1 > 0 && t2 > 0)
                {
                    totalT = Mathf.Min(t1, t2);
                }
                else if (t1 > 0)
                {
                    totalT = t1;
                }
                else
                {
                    totalT = t2;
                }

                // The horizontal speed covers the distance in totalT: 6 units over 0.8 s gives
                // 7.5. It is clamped to ±MaxProjectileVelocity, so 16 units (20 per second) is cut
                // to 12 and the projectile falls short.
                originVelocity.x = (InSceneSingleton<GameManager>.Singleton.EnemyTarget.MainWeaponHitCollider.Bounds.center.x - transform.position.x) / totalT;
                if (Mathf.Abs(originVelocity.x) > MaxProjectileVelocity)
                {
                    originVelocity.x = Mathf.Sign(originVelocity.x) * MaxProjectileVelocity;
                }
                velocity = originVelocity;
                return true;
            }

            return false;
        }

        public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
        {
            // The attack start effect is shown again for each projectile that is thrown.
            AttackStartFX.SetActive(true);
            GelaflorProjectile p = projectile as GelaflorProjectile;
            p.transform.position = transform.position;
            p.Gravity = Gravity;
            p.Velocity = m_projectileVelocity;
        }

        protected override void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
        {
            base.onAnimationEvent(trackEntry, e);
            if (e.Data.Name == "colliderActive")
            {
                // The throw happens on the "colliderActive" animation event, not when the attack
                // starts.
                ThrowProjectile(0, 0f);
            }
        }
    }
}
