/*
 * Throws ProjectileCount gravity projectiles when the attack animation raises its colliderActive
 * event, spawning them at a skeleton bone along with a throw effect. Each projectile copies the
 * owner's current gravity behaviour and starts with the velocity that GetInitialVelocity builds
 * from ThrowPower and ThrowAngle at its index, mirrored by facing. CanReachPosition solves the
 * projectile's ballistic arc to tell whether a target point is within range.
 */
using Pankapu.Helper;
using UnityEngine;

namespace Pankapu
{
	public class FaithBaseWeapon : ThrowingWeapon
	{
		public GravityBehaviourSelector OwnerGravityBehaviourSelector;
		/// <summary>
		/// Each array holds one entry per projectile index, so both need at least ProjectileCount
		/// entries because GetInitialVelocity indexes them directly.
		/// </summary>
		public float[] ThrowPower = new float[] { 15f };
		public float[] ThrowAngle = new float[] { 7f };
		public int ProjectileCount = 1;

		[Header("FXs")]
		public GameObject ThrowFX;

		private Spine.Bone m_bone;

		protected override void Awake()
		{
			base.Awake();
			m_bone = Skeleton.Skeleton.FindBone("BasicAttacKFx");
		}
		protected override void OnDestroy()
		{
			base.OnDestroy();
			OwnerGravityBehaviourSelector = null;
			ThrowFX = null;
			m_bone = null;
		}


		public override void InitializeProjectile(Projectile projectile, float timeElapsedSinceThrow, int index)
		{
			FaithBaseWeaponProjectile prject = projectile as FaithBaseWeaponProjectile;

			prject.CopyBehaviour(OwnerGravityBehaviourSelector.SelectedBehaviour);
			prject.Position = Position;
			prject.LocalVelocity = GetInitialVelocity(index);
		}
		

		protected override void onAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e)
		{
			base.onAnimationEvent(trackEntry, e);

			if (IsAttacking && e.Data.Name == "colliderActive")
			{
				Vector3 localPos = new Vector3(m_bone.WorldX, m_bone.WorldY);
				Position = Skeleton.transform.TransformPoint(localPos);
				// Toggling the effect off and on restarts it if it was still showing. It is then
				// detached so it stays where it spawned while the weapon moves.
				ThrowFX.SetActive(false);
				ThrowFX.SetActive(true);
				ThrowFX.transform.SetParent(null);
				ThrowFX.transform.localScale = CachedTransform.lossyScale;
				ThrowFX.transform.position = Position;
				ThrowFX.transform.eulerAngles = CachedTransform.eulerAngles;
				for (int i = 0; i < ProjectileCount; i++)
				{
					// Passes how far the animation has run past the event as the time elapsed
					// since the throw.
					ThrowProjectile(i, trackEntry.TrackTime - e.Time);
				}
			}
		}
		
		public Vector2 GetInitialVelocity(int projectileIndex)
		{
			float radAngle = Mathf.Deg2Rad * ThrowAngle[projectileIndex];
			float power = ThrowPower[projectileIndex];
			
			// The horizontal sign follows facing, while the vertical sign comes only from the
			// angle. Power 15 at 7 degrees gives about (14.89, 1.83) when facing right.
			return new Vector2(Mathf.Cos(radAngle) * (LookingToTheRight ? (power) : -(power)), Mathf.Sin(radAngle) * Mathf.Abs(power));
		}
		public bool CanReachPosition(Vector3 targetPosition, int projectileIndex = 0)
		{
			return CanReachPosition(Position, targetPosition, projectileIndex);
		}
		public bool CanReachPosition(Vector3 sourcePosition, Vector3 targetPosition, int projectileIndex = 0)
		{
			// Aims a quarter unit above the target.
			targetPosition.y += 0.25f;
			Vector2 initialVelocity = GetInitialVelocity(projectileIndex);
			float yOffset = targetPosition.y - sourcePosition.y;
			float gravity = (ProjectilePrefab as FaithBaseWeaponProjectile).Gravity;
			
			// Solves the arc for the time the projectile reaches the target height, using the form
			// the roots below rely on. A negative discriminant means the arc never reaches that
			// height.
			float discriminant = initialVelocity.y * initialVelocity.y + 2f * gravity * -(yOffset);
			if (discriminant >= 0f)
			{
				float sqrtDiscriminant = Mathf.Sqrt(discriminant);
				float timeToReachFirstRoot = (initialVelocity.y + sqrtDiscriminant) / gravity;
				float timeToReachSecondRoot = (initialVelocity.y - sqrtDiscriminant) / gravity;
				float timeToReachPosition;
				// When both times are positive, the earlier one is taken, which is the pass on the
				// way up.
				if (timeToReachFirstRoot > 0f && timeToReachSecondRoot > 0f)
				{
					timeToReachPosition = Mathf.Min(timeToReachFirstRoot, timeToReachSecondRoot);
				}
				else if (timeToReachFirstRoot > 0f)
				{
					timeToReachPosition = timeToReachFirstRoot;
				}
				else
				{
					timeToReachPosition = timeToReachSecondRoot;
				}
				// The target counts as reachable when the horizontal speed needed to cover the
				// distance in that time does not exceed the throw's own.
				float requiredHorizontalVelocity = Mathf.Abs(targetPosition.x - sourcePosition.x) / timeToReachPosition;
				return requiredHorizontalVelocity <= Mathf.Abs(initialVelocity.x);
			}

			return false;
		}
	}
}
