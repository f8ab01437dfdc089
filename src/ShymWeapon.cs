/*
 * Aims the Shym's thrown projectile. The direction from the weapon to the enemy target's
 * hit-collider centre is frozen when an attack starts. The projectile and the animator's aiming
 * bone follow that fixed direction until the attack ends.
 */
using UnityEngine;
using Spine;

namespace Pankapu
{
    public class ShymWeapon : ThrowingWeapon
    {
        private Vector3 m_fixedTargetPosition;

        public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
        {
            ShymProjectile p = (ShymProjectile)projectile;
            p.Position = Position;

            // Example: a target straight below, at direction (0,-2,0), gives a z rotation of -90
            // degrees.
            p.CachedTransform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(TargetDirection.y,TargetDirection.x) * Mathf.Rad2Deg);
        }

        protected override void onAttackStartConditionImpl()
        {
            base.onAttackStartConditionImpl ();

            m_fixedTargetPosition = RealTargetDirection;
        }

        protected override void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
        {
            base.onAnimationEvent(trackEntry, e);
            if(e.Data.Name == "colliderActive")
            {
                // The throw happens on the clip's collider event, so it uses the aim frozen at
                // attack start.
                this.ThrowProjectile(0,0);
            }
        }
        public Vector3 TargetDirection
        {
            get { return IsAttacking ? m_fixedTargetPosition : RealTargetDirection; }
        }

        private Vector3 RealTargetDirection
        {
            get { return InSceneSingleton<GameManager>.Singleton.EnemyTarget.MainWeaponHitCollider.Bounds.center - Position; }
        }
    }
}
