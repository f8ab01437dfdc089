/*
 * Sets up each thrown SoushProjectile from this weapon. It restarts the startup effect, places the
 * projectile at the weapon, faces it the way the owner faces, and gives it the configured speed
 * and lifespan.
 */
namespace Pankapu
{
    public class SoushThrowingWeapon : ThrowingWeapon
    {
        public UnityEngine.GameObject FX_StartUp;
        public float ProjectileSpeed = 2.0f;
        public float Lifespan = 5.0f;

        public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
        {
            // Toggling the object off and on puts it through activation again, even when it is
            // already active.
            this.FX_StartUp.SetActive(false);
            this.FX_StartUp.SetActive(true);

            SoushProjectile soushProjectile = projectile as SoushProjectile;

            soushProjectile.Position = this.Position;
            soushProjectile.LookingToTheRight = this.Owner.LookingToTheRight;
            soushProjectile.Speed = this.ProjectileSpeed;
            soushProjectile.LifeSpan = this.Lifespan;
        }
    }
}
