/*
 * A placed crystal that splits Ardour bow projectiles. When an attacking projectile from one of
 * six bow weapons enters its trigger, the crystal ends that projectile, fans Count pooled
 * projectiles out between two angles, and then explodes. Its grounded interface is minimal: Ground
 * is set on enable by a short downward ray that must hit the owner's ground collider, and moving
 * ground shifts it by their movement. Spawned projectiles stay in an ignore list until they leave
 * the trigger, so they do not split again. Impact hides the crystal and deactivates it after every
 * destroy effect reports Disabled.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Pankapu
{
	public class ArdourInyanCrystal : GameElement, IGroundedGameElement
	{
		public BoxCollider2D			Collider;
		public GameObject				FloatingCrystal;
		public GameObject				GroundCrystal;
		public float						StartAngle								= -45f;
		public float						EndAngle								= 45f;
		public float						SpecialAirStartAngle;
		public float						SpecialAirEndAngle						= 180f;
		public int							Count									= 3;				// Must be greater than 0
		public ArdourBowProjectile			ProjectilePrefabClassic;
		public ArdourBowProjectileInyan		ProjectilePrefabInyan;
		public ParticleSystemController[]	DestroyFX;

		[Header("Sounds")]
		public FMODUnity.StudioEventEmitter	LoopEmitter;
		public FMODUnity.StudioEventEmitter	ExplosionEmitter;

		private MonoBehaviourPool<ArdourBowProjectile>		m_poolClassic;
		private MonoBehaviourPool<ArdourBowProjectileInyan>	m_poolInyan;
		/// <summary>
		/// Projectiles this crystal spawned; OnTriggerEnter2D skips them, and OnTriggerExit2D
		/// removes each one as it leaves.
		/// </summary>
		private List<AbstractWeapon>						m_ignoredProjectiles	= new List<AbstractWeapon>();
		/// <summary>
		/// Destroy effects that have not finished yet; it counts down to zero in
		/// onDestroyFXDisabledEventHandler.
		/// </summary>
		private int											m_destroyFXCount;

		public Collider2D OwnerGroundCollider
		{
			get;
			set;
		}

		public bool IsGrounded
		{
			get
			{
				return Ground != null;
			}
		}

		public GameObject Ground
		{
			get;
			set;
		}

		public bool IntangibleGroundAllowed
		{
			get
			{
				return false;
			}
		}
		public bool IntangibleGround
		{
			get;
			set;
		}

		public GroundType.EID GroundType
		{
			get;
			set;
		}

		public Collider2D GroundCollider
		{
			get;
			set;
		}

		public float GroundSlope
		{
			get;
			set;
		}

		public Vector2 GroundSlopeGravityDirection
		{
			get;
			set;
		}

		public Bounds PositionColliderBounds {
			get 
			{
				return Collider.bounds;
			}
		}

		public GroundHelper GroundHelper {
			get;
			private set;
		}

		public void ClearGround()
		{
			Ground = null;
		}

		public void SetGround(GameObject ground, Collider2D groundCollider, float groundSlope, Vector2 groundSlopeGravityDirection, bool fromAnotherGround = false)
		{
			GroundSlope = groundSlope;
			GroundSlopeGravityDirection = groundSlopeGravityDirection;
			GroundCollider = groundCollider;
			Ground = ground;
		}

		public bool AffectedByGravitySwitch
		{
			get
			{
				return false;
			}
		}

		public Vector2 GravityDirection
		{
			get
			{
				return Vector2.down;
			}
		}

		public bool InteractWithPlatforms
		{
			get
			{
				return false;
			}
		}

		public virtual Vector2 ComputeWorldVerticalDeltaMovement (bool fromMovingGround)
		{
			return Vector2.zero;	
		}

		public void CheckMovingGround(Collider2D movingGroundCollider, Vector2 movingGroundMovement)
		{
		}

		public void MoveWithGround(Vector3 movingGroundMovement)
		{
			Position += movingGroundMovement;
		}

		public virtual void PushedByGround(MovingGround ground, Collider2D groundCollider, Vector3 groundMovement)
		{
			Position += groundMovement;
		}

		protected override void Awake ()
		{
			base.Awake();

			// Each pool starts at Count, because one split takes Count projectiles from only one
			// of the two pools.
			m_poolClassic = new MonoBehaviourPool<ArdourBowProjectile> (ProjectilePrefabClassic, Count);
			m_poolInyan = new MonoBehaviourPool<ArdourBowProjectileInyan> (ProjectilePrefabInyan, Count);
		}
		protected override void OnDestroy ()
		{
			base.OnDestroy();

			Collider = null;
			FloatingCrystal = null;
			GroundCrystal = null;
			ProjectilePrefabClassic = null;
			ProjectilePrefabInyan = null;
			DestroyFX = null;
			LoopEmitter = null;
			ExplosionEmitter = null;
			OwnerGroundCollider = null;

			if (m_poolClassic != null)
			{
				m_poolClassic.Destroy();
				m_poolClassic = null;
			}
			if (m_poolInyan != null)
			{
				m_poolInyan.Destroy();
				m_poolInyan = null;
			}

			m_ignoredProjectiles = null;
		}

		protected override void OnEnable ()
		{
			base.OnEnable();

			FloatingCrystal.SetActive(true);
			// Only a hit on the exact OwnerGroundCollider within 1.05 units below counts. The
			// ground crystal is shown only in that case.
			RaycastHit2D[] hits = Physics2D.RaycastAll (this.Position, Vector2.down, 1.05f);
			foreach (RaycastHit2D hit in hits)
			{
				if (hit.collider == OwnerGroundCollider)
				{
					Ground = hit.collider.gameObject;
					break;
				}
			}
			GroundCrystal.SetActive (this.IsGrounded);

			Collider.enabled = true;

			LoopEmitter.Play ();
		}

		void OnTriggerEnter2D(Collider2D collider)
		{
			if (!triggerEnterEnabled)
				return;

			WeaponCollider weaponCollider = collider.GetComponent<WeaponCollider>();
			// The projectile must be attacking and must not be one of this crystal's own split
			// projectiles still inside the trigger.
			if (weaponCollider && weaponCollider.Weapon.IsProjectile && weaponCollider.Weapon.IsAttacking &&
				!m_ignoredProjectiles.Contains(weaponCollider.Weapon))
			{
				Projectile projectile = weaponCollider.Weapon as Projectile;
				if (projectile)
				{
					if (projectile.SourceWeapon.WeaponID == EWeaponID.ArdourBowGround ||
						projectile.SourceWeapon.WeaponID == EWeaponID.ArdourBowAir ||
						projectile.SourceWeapon.WeaponID == EWeaponID.ArdourSpecialAir ||
						projectile.SourceWeapon.WeaponID == EWeaponID.ArdourBowGroundInyan ||
						projectile.SourceWeapon.WeaponID == EWeaponID.ArdourBowAirInyan ||
						projectile.SourceWeapon.WeaponID == EWeaponID.ArdourSpecialAirInyan)
					{
						// The direction and combo are read before EndAttack ends the incoming
						// projectile.
						float angle = projectile.CachedTransform.eulerAngles.z * Mathf.Deg2Rad;
						Vector3 direction = new Vector3 (Mathf.Cos (angle), Mathf.Sin (angle), 0f);
						int combo = projectile.CurrentComboIndex;
						projectile.EndAttack(false);

						// A nearly vertical shot (|x| < 0.01) uses the special-air angle range,
						// which defaults to 0 to 180.
						bool specialAir = Mathf.Abs (direction.x) < 0.01f;

						// Throw Count projectiles
						for (int i = 0; i < Count; i++)
						{
							float projectileAngle = 0f;
							if (specialAir)
							{
								// With Count 3 the blend factors are 0, 0.5 and 1, which gives 0,
								// 90 and 180 degrees. With Count 1 the factor is 0.5, so one
								// projectile goes at 90.
								projectileAngle = Mathf.LerpAngle (SpecialAirStartAngle, SpecialAirEndAngle,
										Count == 1 ? 0.5f : (float)i / (float)(Count - 1));
							}
							else
							{
								// A shot facing left adds 180 to both bounds, so the defaults
								// -45..45 become 135..225. LerpAngle then gives 135, 180 and 225
								// for Count 3, while facing right gives -45, 0 and 45.
								projectileAngle = Mathf.LerpAngle (direction.x > 0f ? StartAngle : StartAngle + 180f, direction.x > 0f ? EndAngle : EndAngle + 180f,
										Count == 1 ? 0.5f : (float)i / (float)(Count - 1));
							}

							// The three classic bow IDs draw from the classic pool, and the Inyan
							// IDs draw from the Inyan pool.
							ArdourBowProjectile p = projectile.SourceWeapon.WeaponID == EWeaponID.ArdourBowGround ||
								projectile.SourceWeapon.WeaponID == EWeaponID.ArdourBowAir ||
								projectile.SourceWeapon.WeaponID == EWeaponID.ArdourSpecialAir ?
									m_poolClassic.GetObject () :
									m_poolInyan.GetObject ();
							p.Owner = projectile.Owner;
							p.SourceWeapon = projectile.SourceWeapon;
							// Each spawned projectile keeps the incoming projectile's owner,
							// source weapon and combo index.
							p.StartCombo = combo;
							p.RelativeDamagesSource = projectile.SourceWeapon.RelativeDamagesSource;
							p.CachedTransform.eulerAngles = new Vector3 (0f, 0f, projectileAngle);
							p.Position = this.Position;
							p.gameObject.SetActive (true);
							p.Initialize ();
							p.StartAttack ();

							m_ignoredProjectiles.Add (p);
						}

						// Runs once, after every split projectile has been launched.
						Impact ();
					}
				}
			}
		}

		void OnTriggerExit2D(Collider2D collider)
		{
			if (!triggerExitEnabled)
				return;

			WeaponCollider weaponCollider = collider.GetComponent<WeaponCollider>();
			if (weaponCollider && weaponCollider.Weapon.IsProjectile)
			{
				m_ignoredProjectiles.Remove (weaponCollider.Weapon);
			}
		}

		public void Impact ()
		{
			LoopEmitter.Stop ();
			ExplosionEmitter.Play ();

			FloatingCrystal.SetActive(false);
			GroundCrystal.SetActive(false);
			Collider.enabled = false;

			// The counter is set to the effect count before the effects start. If DestroyFX is
			// empty, no handler runs and nothing here deactivates the object.
			m_destroyFXCount = DestroyFX.Length;
			for (int i = 0; i < DestroyFX.Length; i++)
			{
				var destroyFX = DestroyFX [i];
				destroyFX.Disabled += onDestroyFXDisabledEventHandler;
				destroyFX.gameObject.SetActive (true);
			}
		}

		private void onDestroyFXDisabledEventHandler (object sender, EventArgs e)
		{
			var particle = sender as ParticleSystemController;
			// The handler is removed, so an effect reused by a later Impact counts only once.
			particle.Disabled -= onDestroyFXDisabledEventHandler;
			if ((--m_destroyFXCount) == 0)
			{
				this.gameObject.SetActive (false);
			}
		}
	}
}
