/*
 * Places stomp projectiles on the rim of the owner's circle collider and aims them along this
 * thrower's Direction, giving each projectile the same circle collider and transform as its owner.
 */
using Pankapu.Helper;
using UnityEngine;

namespace Pankapu
{
  public class IketomiHandStompProjectileThrower : ThrowingWeapon
  {
    public CircleGravityBehaviour OwnerCircleGravityBehaviour = null;
    public float Direction = 1.0f;

    protected override void OnDestroy()
    {
      base.OnDestroy();
      OwnerCircleGravityBehaviour = null;
    }

    public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
    {
      IketomiHandStompProjectile iketomiHandStompProjectile = projectile as IketomiHandStompProjectile;
      // Projects the thrower onto the circle: centre plus radius times the unit vector from centre
      // to thrower. With centre (0,0), radius 5 and thrower at (0,10), the projectile starts at
      // (0,5).
      iketomiHandStompProjectile.Position = OwnerCircleGravityBehaviour.CircleColliderTransform.position + OwnerCircleGravityBehaviour.CircleCollider.radius *
                                               (Position - OwnerCircleGravityBehaviour.CircleColliderTransform.position).normalized;
      // The prefab's sign for Speed is ignored and only its magnitude is kept; a Direction of
      // exactly 0 counts as leftward here and in LookingToTheRight.
      iketomiHandStompProjectile.Speed = Direction > 0.0f ? Mathf.Abs(iketomiHandStompProjectile.Speed) : -Mathf.Abs(iketomiHandStompProjectile.Speed);
      iketomiHandStompProjectile.LookingToTheRight = Direction > 0.0f;
      iketomiHandStompProjectile.CircleCollider = OwnerCircleGravityBehaviour.CircleCollider;
      iketomiHandStompProjectile.CircleColliderTransform = OwnerCircleGravityBehaviour.CircleColliderTransform;
    }
  }
}
