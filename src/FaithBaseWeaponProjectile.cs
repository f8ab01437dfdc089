/*
 * Projectile of the Faith base weapon that flies under gravity, turns toward its travel direction,
 * and on activation or impact swaps its body for an explosion animation and a collider chosen by
 * combo step. Initialize reads the equipped Faith nebula, for a Pankapu owner only, to pick those
 * pieces and the explosion skin. impactImpl shows the explosion, and its animation-complete
 * handler disables the projectile. With Timako on the third combo step the impact also drops a
 * lava puddle on ground found by a raycast.
 */
using UnityEngine;
using FMOD.Studio;

namespace Pankapu
{
	public class FaithBaseWeaponProjectile : GravityProjectile
	{
		public GameObject Body;
		public GameObject[] Colliders;
		public Spine.Unity.SkeletonAnimation[] Explosions;
		public TrailRenderer TrailRenderer;

		[Header("Nebula3")]
		public LayerMask ObstacleLayer;
		public float Nebula3RelativeDamages = 1.0f;

		[Header("Sounds")]
		public FMODUnity.StudioEventEmitter ImpactEmitter;
		
		private int m_comboIndex;
		private GameObject m_activeCollider;
		private Spine.Unity.SkeletonAnimation m_activeExplosion;

		private int m_activationFrame;
		private float m_activationTimer;

		private NebulaData.ENabulaGroup m_nebulaGroup;

		/// <summary>
		/// Explosion skins indexed by the integer value of the nebula group.
		/// </summary>
		private static string[] m_skinNames = { "Level_01", "Level_01", "Inyan", "Gehod", "Level_01" };

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Body = null;
			Colliders = null;
			Explosions = null;
			TrailRenderer = null;
			ImpactEmitter = null;
			m_activeCollider = null;
			m_activeExplosion = null;
		}

		public override void Initialize()
		{
			base.Initialize();

			TrailRenderer.enabled = true;
			Body.SetActive(true);

			// Projectiles of any other owner use the Undefined group.
			NebulaData nebula = Owner.ActorID == EActorID.Pankapu ? NebulaData.GetById(GameDataManager.Singleton.CurrentData.GetEquipedNebula(EAegisType.Faith)) : null;
			m_nebulaGroup = nebula ? nebula.Group : NebulaData.ENabulaGroup.Undefined;

			if (m_nebulaGroup != NebulaData.ENabulaGroup.Inyan)
			{
				m_comboIndex = CurrentComboIndex;
				m_activeCollider = Colliders[m_comboIndex];
				m_activeExplosion = Explosions[m_comboIndex];
			}
			else
			{
				// Inyan uses the first explosion and collider whatever the combo step.
				m_activeExplosion = Explosions[0];
				m_activeCollider = Colliders[0];
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			if (m_activeCollider)
			{
				m_activeCollider.gameObject.SetActive(false);
				m_activeCollider = null;
			}
		}

		public override void RunImpl(float deltaTime)
		{
			if (Body.activeSelf)
			{
				// The angle of the reversed gravity vector plus the velocity angle in the
				// gravity-local frame gives the world heading; the 90-degree offset turns the
				// transform's up axis onto that heading.
				float angle = Mathf.Atan2(-GravityDirection.y, -GravityDirection.x);
				angle += Mathf.Atan2(LocalVelocity.y, LocalVelocity.x);
				Vector3 euler = m_transform.eulerAngles;
				euler.z = angle * Mathf.Rad2Deg - 90.0f;
				m_transform.eulerAngles = euler;
			}

			if (IsActivated)
			{
				m_activationTimer += Time.deltaTime;
				// The attack ends only once more than two frames and at least 0.1 s have passed;
				// activated at frame 100, the earliest end is frame 103.
				if (m_activationFrame + 2 < Time.frameCount && m_activationTimer >= 0.1f)
				{
					EndAttack(false);
				}
			}
		}

		protected override void onWeaponActivationImpl()
		{
			base.onWeaponActivationImpl();

			m_activationFrame = Time.frameCount;
			m_activationTimer = 0.0f;
			impactImpl();
		}

		protected override void impactImpl()
		{
			// The Body.activeSelf check makes the impact run once per flight even if both
			// activation and a collision call it.
			if (Body.activeSelf)
			{
				Body.SetActive(false);
				ImpactEmitter.Play();

				MovementEnabled = false;

				// With movement stopped, the explosion is aligned only against gravity, ignoring
				// velocity.
				float angle = Mathf.Atan2(-GravityDirection.y, -GravityDirection.x);
		        Vector3 euler = m_transform.eulerAngles;
		        euler.z = angle * Mathf.Rad2Deg - 90.0f;
		        m_transform.eulerAngles = euler;

				m_activeExplosion.gameObject.SetActive(true);
				m_activeExplosion.skeleton.SetSkin(m_skinNames[(int)m_nebulaGroup]);
				// Combo step 0 plays Impact_01 and step 2 plays Impact_03.
				m_activeExplosion.state.SetAnimation(0, "Impact_" + (m_comboIndex + 1).ToString("00"), false);
				m_activeExplosion.state.Complete += onAnimationCompleteEventHandler;

				m_activeCollider.gameObject.SetActive(true);

				if (m_comboIndex == 2 && m_nebulaGroup == NebulaData.ENabulaGroup.Timako)
				{
					// The ray starts one unit against gravity and reaches two units along it,
					// finding ground up to one unit beyond the projectile.
					RaycastHit2D hit = Physics2D.Raycast((Vector2)Position - GravityDirection * 1.0f, GravityDirection, 2.0f, ObstacleLayer);
					if (hit)
					{
						LavaPuddleManager.Singleton.SpawnOnGround(hit.collider, hit.point, 6.0f, Mathf.RoundToInt(RelativeDamagesSource.Value * Nebula3RelativeDamages), 5.0f, Owner, EAegisType.Faith, EActorType.Enemy);
					}
				}
			}
		}

		private void onAnimationCompleteEventHandler(Spine.TrackEntry trackEntry)
		{
			m_activeExplosion.state.Complete -= onAnimationCompleteEventHandler;

			TrailRenderer.enabled = false;

			disable();
		}
	}
}
