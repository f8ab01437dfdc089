/*
 * Fires a projectile on the animation's "colliderActive" event. The shot is aimed from the weapon
 * toward the centre of the enemy target's hit collider, kept on the facing side, and clamped to
 * MaxDeltaAngle degrees from horizontal.
 */
using UnityEngine;
using Spine;

namespace Pankapu
{
    public class KargidanThrowingWeapon : ThrowingWeapon
    {
        public GameObject SpitFX;
        public float MaxDeltaAngle = 30;

        protected override void OnDestroy()
        {
            base.OnDestroy();

            SpitFX = null;
        }

        public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
        {
            Vector3 direction = InSceneSingleton<GameManager>.Singleton.EnemyTarget.MainWeaponHitCollider.Bounds.center - this.Position;
            
            // A target behind the weapon has x replaced by ±1 toward the facing side, so the shot
            // never goes backwards.
            if (Mathf.Sign(direction.x) != Mathf.Sign(ForwardDirection.x))
                direction.x = Mathf.Sign(ForwardDirection.x);

            float angle = Mathf.Atan2(direction.y,direction.x)*Mathf.Rad2Deg;
            float actualAngle = (direction.x < 0) ? 180 : 0;
            // Example: facing left at (-1,1) gives 135 against a reference of 180, a delta of -45;
            // with a limit of 30 it clamps to 150.
            float deltaAngle = Mathf.DeltaAngle(actualAngle,angle);
            if(Mathf.Abs(deltaAngle) > MaxDeltaAngle)
                angle = actualAngle + MaxDeltaAngle * Mathf.Sign(deltaAngle);

            KardiganProjectile p = (KardiganProjectile)projectile;
            p.Position = this.Position;
            p.CachedTransform.eulerAngles = new Vector3(0,0,angle);
        }

        protected override void onAnimationEvent (TrackEntry trackEntry, Spine.Event e)
        {
            base.onAnimationEvent (trackEntry, e);
            if(e.Data.Name == "colliderActive")
            {
                this.ThrowProjectile(0,0);
                // Turning it off and then on restarts the effect.
                this.SpitFX.gameObject.SetActive(false);
                this.SpitFX.gameObject.SetActive(true);
            }
        }
    }
}
