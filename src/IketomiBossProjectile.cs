/*
 * A projectile that strikes the planet. Initialize places a detached Target marker ahead of it.
 * After Delay it flies along its z-rotation, reversed when facing left, at Speed. It stops at the
 * planet's surface, or when it passes the planet's centre, and then ends its attack. The impact
 * plays a sound, hides the marker, shows the impact animation and shakes the camera; the
 * projectile disables itself when that animation completes. Being sent back reflects its heading
 * about the given normal.
 */
using UnityEngine;

namespace Pankapu
{
	public class IketomiBossProjectile : Projectile
	{
		#region Variables

		public float TargetVerticalOffset = 1f;
		public float Speed = 15f;
		public float Delay = 2f;
		public Transform Target;
		public Spine.Unity.SkeletonAnimation Impact;
		private bool m_movementEnabled;
		private bool m_delayTimerEnabled;
		private float m_delayTimer;

		[Header( "Sound" )]
		public FMODUnity.StudioEventEmitter ImpactEmitter;

		/// <summary>
		/// Circle and transform of the planet that ends the flight; they must be set before
		/// movement begins.
		/// </summary>
		public CircleCollider2D TargetCollider { get; set; }
		public Transform TargetColliderTransform { get; set; }
		#endregion


		#region MonoBehaviour methods

		protected override void OnDestroy()
		{
			base.OnDestroy();

			this.Target = null;
			this.Impact = null;
			this.ImpactEmitter = null;
			this.TargetCollider = null;
			this.TargetColliderTransform = null;
		}
		#endregion


		#region Projectile implementation

		public override void Initialize()
		{
			base.Initialize();

			this.m_movementEnabled = false;
			this.m_delayTimerEnabled = true;
			this.m_delayTimer = 0f;

			this.Target.gameObject.SetActive( true );
			this.Target.SetParent( this.CachedTransform, false );
			// The marker sits 49 + TargetVerticalOffset units along the projectile's local x,
			// rotated 90°; it is then unparented while keeping its world pose, so it stays put.
			this.Target.localPosition = new Vector3( 49f + this.TargetVerticalOffset, 0f, 0f );
			this.Target.localEulerAngles = new Vector3( 0f, 0f, 90f );
			this.Target.SetParent( null, true );
		}

		public override void RunImpl( float deltaTime )
		{
			if( this.m_delayTimerEnabled )
			{
				this.m_delayTimer += Time.deltaTime;
				if( this.m_delayTimer >= this.Delay )
				{
					this.m_delayTimerEnabled = false;
					this.m_movementEnabled = true;
				}
			}

			if( this.m_movementEnabled )
			{
				var mvmtAngle = this.CachedTransform.eulerAngles.z * Mathf.Deg2Rad;
				if( !this.LookingToTheRight )
				{
					mvmtAngle += Mathf.PI;
				}
				var movementDirection = new Vector3( Mathf.Cos( mvmtAngle ), Mathf.Sin( mvmtAngle ), 0f );
				// Offsets from the planet centre are taken before and after the step, to catch a
				// frame that jumps past the surface.
				var previousDirection = this.Position - this.TargetColliderTransform.position;
				this.Position += movementDirection * this.Speed * deltaTime;
				var direction = this.Position - this.TargetColliderTransform.position;

				// A negative dot product means the step crossed the centre; for example, offsets
				// (3, 0) then (-1, 0) give -3.
				if( direction.magnitude < this.TargetCollider.radius || Vector3.Dot( previousDirection, direction ) < 0f )
				{
					// The projectile is snapped onto the surface along the pre-step direction, so
					// it never ends inside the planet.
					this.Position = this.TargetColliderTransform.position + previousDirection.normalized * this.TargetCollider.radius;
					this.EndAttack( false );
				}
			}
		}

		protected override void sendBackImpl( Vector3 normal )
		{
			var mvmtAngle = this.CachedTransform.eulerAngles.z * Mathf.Deg2Rad;
			if( !this.LookingToTheRight )
			{
				mvmtAngle += Mathf.PI;
			}
			var movementDirection = new Vector3( Mathf.Cos( mvmtAngle ), Mathf.Sin( mvmtAngle ), 0f );
			// This is the mirror reflection r = d - 2(d·n)n, with n taken as unit length; for
			// example, d = (1, 0) and n = (-1, 0) give (-1, 0), which is then turned into a 180°
			// z-rotation.
			var newDirection = (movementDirection - (2f * (Vector3.Dot( movementDirection, normal ) * normal))).normalized;

			this.CachedTransform.eulerAngles = new Vector3(
				this.CachedTransform.eulerAngles.x,
				this.CachedTransform.eulerAngles.y,
				Mathf.Atan2( newDirection.y, newDirection.x ) * Mathf.Rad2Deg );
		}

		protected override void impactImpl()
		{
			if( this.ImpactEmitter )
			{
				this.ImpactEmitter.Play();
			}

			if( this.Target )
			{
				this.Target.gameObject.SetActive( false );
			}

			if( this.Impact )
			{
				this.Impact.gameObject.SetActive( true );
				// The handler is subscribed here and removed in the callback, so a pooled
				// projectile does not stack handlers across uses.
				this.Impact.state.Complete += onImpactAnimationCompleteEventHandler;
			}

			this.m_movementEnabled = false;

			if( InSceneSingleton<GameManager>.Singleton && InSceneSingleton<GameManager>.Singleton.MainCamera )
			{
				var action = ActionPool<CameraShakeAction>.GetAction();
				action.Target = InSceneSingleton<GameManager>.Singleton.MainCamera;
				action.Amount = new Vector2( 0.2f, 0.2f );
				action.Duration = 0.1f;
				action.Start();
			}
		}

		private void onImpactAnimationCompleteEventHandler( Spine.TrackEntry trackEntry )
		{
			this.Impact.state.Complete -= onImpactAnimationCompleteEventHandler;
			this.Impact.gameObject.SetActive( false );

			// The projectile is disabled only after the impact animation finishes.
			this.disable();
		}
		#endregion
	}
}
