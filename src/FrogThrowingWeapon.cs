/*
 * Sets up each frog projectile at the weapon's position with a fixed speed. It also passes the
 * owner's current ground and gravity direction so the projectile can check that it is still on
 * that surface. Successive projectiles go in opposite directions.
 */
using UnityEngine;

namespace Pankapu
{
    public class FrogThrowingWeapon : ThrowingWeapon
    {
        #region PUBLIC_FIELDS
        public float ProjectileSpeed = 4.0f;
        #endregion

        #region PRIVATE_FIELDS
        private int m_projectileIndex;
        #endregion

        #region PROPERTIES
        #endregion

        #region CONSTRUCTORS
        #endregion

        #region UNITY_CALLBACKS
        #endregion

        #region EVENT_HANDLERS
        #endregion

        #region PRIVATE_METHODS
        #endregion

        #region PUBLIC_METHODS
        public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
        {
            var frogProjectile = projectile as FrogThrowingWeaponProjectile;
            frogProjectile.Position = Position;
            frogProjectile.Speed = ProjectileSpeed;
            // m_projectileIndex counts every projectile this weapon has set up. Even counts (0, 2,
            // …) follow the weapon's facing and odd counts go the other way.
            frogProjectile.LookingToTheRight = m_projectileIndex++ % 2 == 0 ? LookingToTheRight : !LookingToTheRight;
            frogProjectile.Ground = Owner.Ground;
            frogProjectile.GroundCheckDirection = Owner.GravityDirection;
        }
        #endregion
    }
}
