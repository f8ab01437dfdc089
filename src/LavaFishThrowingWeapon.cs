/*
 * Throws a lava projectile when the attack animation raises its "colliderActive" event. The
 * projectile is aimed at the enemy target, but its angle is clamped to within MaxDeltaAngle
 * degrees of horizontal on the target's side.
 */
using Spine;
using UnityEngine;

namespace Pankapu
{
    public class LavaFishThrowingWeapon : ThrowingWeapon
    {
        #region PUBLIC_FIELDS
        /// <summary>
        /// Largest angle in degrees between the throw and the horizontal, up or down.
        /// </summary>
        public float MaxDeltaAngle = 30.0f;
        #endregion

        #region PRIVATE_FIELDS
        #endregion

        #region PROPERTIES
        #endregion

        #region CONSTRUCTORS
        #endregion

        #region UNITY_CALLBACKS
        protected override void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
        {
            base.onAnimationEvent(trackEntry, e);

            if (e.Data.Name == "colliderActive")
                ThrowProjectile();
        }
        #endregion

        #region EVENT_HANDLERS
        #endregion

        #region PRIVATE_METHODS
        #endregion

        #region PUBLIC_METHODS
        public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
        {
            // Vector from the weapon to the centre of the target's main hit collider.
            var toSpite = InSceneSingleton<GameManager>.Singleton.EnemyTarget.MainWeaponHitCollider.Bounds.center - Position;
            var angle = Mathf.Atan2(toSpite.y, toSpite.x) * Mathf.Rad2Deg;

            // Horizontal reference: 0° when the target is to the right (including straight above),
            // 180° when it is to the left.
            var leftAngle = toSpite.x >= 0 ? 0.0f : 180;
            var deltaAngle = Mathf.DeltaAngle(leftAngle, angle);

            // Example with MaxDeltaAngle 30: a target up and to the right at 60° gives deltaAngle
            // 60, so the angle becomes 30. A target up and to the left at 120° gives deltaAngle
            // -60, so the angle becomes 150.
            if (Mathf.Abs(deltaAngle) > MaxDeltaAngle)
                angle = leftAngle + (MaxDeltaAngle * Mathf.Sign(deltaAngle));

            var lavaFishProjectile = projectile as LavaFishProjectile;
            lavaFishProjectile.Position = Position;
            // The clamped angle is applied as a z rotation in degrees.
            lavaFishProjectile.CachedTransform.eulerAngles = new Vector3(0.0f, 0.0f, angle);
        }
        #endregion
    }
}
