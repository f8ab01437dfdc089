/*
 * Places each thrown BraverySwordProjectile at the thrower's position and turns its z rotation
 * toward the Direction transform, which gives the heading the projectile then flies along.
 */
namespace Pankapu
{
    public class BraverySwordProjectileThrower : ThrowingWeapon
    {
        public UnityEngine.Transform Direction;

        #region UnityMethods

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.Direction = null;
        }
        #endregion

        public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
        {
            BraverySwordProjectile newProjectile = projectile as BraverySwordProjectile;

            newProjectile.Position = this.Position;

            // Normalised vector from thrower to Direction; Atan2 turns it into an angle, so a
            // target straight above gives 90 degrees.
            UnityEngine.Vector3 direction = (this.Direction.position - this.Position).normalized;
            // Only z is set; the projectile reads its heading from this angle alone.
            newProjectile.CachedTransform.eulerAngles = new UnityEngine.Vector3(0, 0, UnityEngine.Mathf.Atan2(direction.y, direction.x) * UnityEngine.Mathf.Rad2Deg);
        }
    }
}
