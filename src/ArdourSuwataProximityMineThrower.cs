/*
 * Throws one proximity mine per "colliderActive" animation event during an attack, and keeps at
 * most one mine in play: the earlier mine's attack is ended before the new one is set up. The new
 * mine copies the owner's selected gravity behaviour and gets a launch velocity at ThrowAngle,
 * flipped to match the facing. For non-circle gravity, if the mine's collider box at the weapon
 * position would overlap an obstacle, the spawn x is moved back to the owner's x.
 */
using UnityEngine;

namespace Pankapu
{
    public class ArdourSuwataProximityMineThrower : ThrowingWeapon
    {
        #region Fields
        public GravityBehaviourSelector OwnerGravityBehaviourSelector;
        public LayerMask ObstacleLayer;

        public float ThrowPower = 8f;
        public float ThrowAngle = 40f;

        private ArdourSuwataProximityMine m_throwedProjectile;
        #endregion

        #region MonoBehaviourMessages
        protected override void OnDestroy()
        {
            base.OnDestroy();

            OwnerGravityBehaviourSelector = null;
            m_throwedProjectile = null;
        }
        #endregion

        #region ThrowingWeaponMessages
        public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
        {
            // Unity's bool conversion is false for null or destroyed objects, so only a live
            // earlier mine is ended.
            if (m_throwedProjectile)
            {
                m_throwedProjectile.EndAttack(false);
            }

            ArdourSuwataProximityMine mineInstance = projectile as ArdourSuwataProximityMine;

            mineInstance.CopyBehaviour(OwnerGravityBehaviourSelector.SelectedBehaviour);

            float angleRadian = Mathf.Deg2Rad * ThrowAngle;
            // With power 8 and 40 degrees, x is about ±6.13 depending on facing, and y is about
            // 5.14. Abs keeps the upward part positive even when the power is negative.
            mineInstance.LocalVelocity = new Vector2(Mathf.Cos(angleRadian) * (LookingToTheRight ? ThrowPower : -ThrowPower), Mathf.Sin(angleRadian) * Mathf.Abs(ThrowPower));

            // Circle gravity skips the obstacle test and always spawns at the weapon.
            if (mineInstance.GravityBehaviour.BehaviourType == AbstractGravityBehaviour.EGravityBehaviourType.Circle)
            {
                projectile.Position = Position;
            }
            else
            {
                // The box has the collider's size and is centred on the weapon position plus the
                // collider offset. For example, size (1, 1) with no offset at (3, 2) spans (2.5,
                // 1.5) to (3.5, 2.5).
                Vector2 min = new Vector2(Position.x - mineInstance.PositionCollider.size.x / 2 + mineInstance.PositionCollider.offset.x, Position.y - mineInstance.PositionCollider.size.y / 2 + mineInstance.PositionCollider.offset.y);
                Vector2 max = new Vector2(Position.x + mineInstance.PositionCollider.size.x / 2 + mineInstance.PositionCollider.offset.x, Position.y + mineInstance.PositionCollider.size.y / 2 + mineInstance.PositionCollider.offset.y);

                Collider2D collision = Physics2D.OverlapArea(min, max, (int)ObstacleLayer);

                if (collision)
                {
                    // Uses the owner's x with the weapon's y and z, so the mine starts where the
                    // owner already stands rather than inside the obstacle.
                    projectile.Position = new Vector3(Owner.Position.x, Position.y, Position.z);
                }
                else
                {
                    projectile.Position = Position;
                }
            }

            // Remembered so the next throw can end this mine.
            m_throwedProjectile = mineInstance;
        }
        #endregion

        #region Spine.AnimationState.EventDelegate
        protected override void onAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e)
        {
            base.onAnimationEvent(trackEntry, e);

            if ((IsAttacking == true) && (e.Data.Name == "colliderActive"))
            {
                ThrowProjectile(0);
            }
        }
        #endregion
    }
}
