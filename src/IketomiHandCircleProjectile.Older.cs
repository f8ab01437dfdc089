/*
 * Moves a projectile along a circle around the centre of a circle collider, keeping its current
 * distance to that centre, and disables it on impact. CircleCollider and CircleColliderTransform
 * must be assigned before RunImpl runs, because every step reads both.
 */
using UnityEngine;

namespace Pankapu
{
	public class IketomiHandCircleProjectile : Projectile
	{
		// Ref.
		public Transform CachedTransform { get; private set; }
		public CircleCollider2D CircleCollider { get; set; }
		public Transform CircleColliderTransform { get; set; }

		// Params.
		public float Radius = 0.5f;
		public float Speed = 12f;

		protected override void Awake()
		{
			base.Awake();

			CachedTransform = GetComponent<Transform>();
		}

		public override void Initialize()
		{
			base.Initialize();
		}

		public override void RunImpl(float deltaTime)
		{
			// Surface circle (speed) move.
			Vector2 directionVector = new Vector2(CircleColliderTransform.position.x - Position.x, CircleColliderTransform.position.y - Position.y);
			// The angular step in radians is the arc Speed * deltaTime over the collider radius,
			// not over the projectile's own distance. With Speed 12, deltaTime 0.02 and radius 4
			// it is 0.06 rad, whatever the projectile's height.
			float tanValue = Speed * deltaTime / CircleCollider.radius;
			float speedRot = Mathf.Atan2(directionVector.y, directionVector.x) - tanValue;
			Vector3 speedMove = new Vector3(Mathf.Cos(speedRot) * directionVector.magnitude, Mathf.Sin(speedRot) * directionVector.magnitude, 0f);
			// The vector is only rotated, so subtracting it from the centre keeps the distance
			// unchanged. A positive Speed lowers the angle, which turns the projectile clockwise
			// around the centre.
			Position = CircleColliderTransform.position - speedMove;
		}

		protected override void sendBackImpl(Vector3 normal)
		{

		}

		protected override void impactImpl()
		{
			disable();
		}
	}
}
