/*
 * A boss projectile that flies in a straight line. Listed player swords can bat it back, and the
 * boss's send-back zone can return it again. Initialize records the owner at spawn, and later
 * checks compare Owner against that value to tell an outgoing shot from a returned one. RunImpl
 * moves it each frame and ends the attack once its body leaves the main camera view. sendBackImpl
 * re-aims and turns it, and impactImpl plays an explosion and hides it. Both effect pools are
 * built in Awake and torn down in OnDestroy.
 */
using UnityEngine;
using System;

namespace Pankapu
{		
	public class GangreynBossProjectile : Projectile
	{
		public RendererVisibility BodyVisibility;
		public GameObject SendBackFX;
		public GameObject ExplosionFX;
		[Header("SFXs")]
		public FMODUnity.StudioEventEmitter RepelEmitter;

		public Vector3 Direction = Vector3.down;
		public float Speed = 10f;
		/// <summary>
		/// Weapon IDs whose hits can return the projectile; checkSendBack looks them up with
		/// Array.IndexOf.
		/// </summary>
		public EWeaponID[] Weapons = new EWeaponID[] { EWeaponID.BraverySwordGround, EWeaponID.BraverySwordAir };
		/// <summary>
		/// Counts how many times the send-back zone has tried to return this shot; Initialize
		/// resets it to zero.
		/// </summary>
		public int SendBackCount { get; set; }

		private bool m_isAlive;
		private Actor m_initialOwner;
		private GameObjectPool m_explosionPool;
		private GameObjectPool m_sendBackPool;

		protected override void Awake()
		{
			base.Awake();

			m_explosionPool = new GameObjectPool(ExplosionFX, 1, true, null);
			m_sendBackPool = new GameObjectPool(SendBackFX, 2, true, null);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			BodyVisibility = null;
			SendBackFX = null;
			ExplosionFX = null;
			RepelEmitter = null;
			m_initialOwner = null;

			if (m_explosionPool != null)
			{
				m_explosionPool.Destroy();
				m_explosionPool = null;
			}
			if (m_sendBackPool != null)
			{
				m_sendBackPool.Destroy();
				m_sendBackPool = null;
			}
		}

		public override void Initialize()
		{
			base.Initialize();

			SendBackCount = 0;
			m_initialOwner = Owner;

			m_isAlive = true;
			// oriente
			var eulerAngles = this.EulerAngles;
			// Turns the sprite to face its travel direction: for the default Direction (0,-1),
			// Atan2 gives -90 degrees.
			eulerAngles.z = Mathf.Atan2(Direction.y, Direction.x) * Mathf.Rad2Deg;
			this.EulerAngles = eulerAngles;

			// Audio
			RepelEmitter.Play();
		}

		public override void RunImpl(float deltaTime)
		{
			if (m_isAlive)
			{
				Position += Direction * Speed * deltaTime;
			}

			// This check still runs after impact has stopped movement, so the attack also ends
			// once the body is off screen.
			if (!BodyVisibility.IsVisibleByMainCamera)
			{
				EndAttack(false);
			}
		}

		protected override void sendBackImpl(Vector3 normal)
		{
			// Shake
			var cameraShake = ActionPool<CameraShakeAction>.GetAction();
			cameraShake.Target = GameManager.Singleton.MainCamera;
			cameraShake.Amount = Vector2.right * .25f;
			cameraShake.Duration = .15f;
			cameraShake.Start();

			// Direction
			if (this.Owner == m_initialOwner)
			{
				Direction = (GameManager.Singleton.EnemyTarget.PositionColliderBounds.center - this.Position).normalized;
			}
			else if (this.Owner.LookingToTheRight)
			{
				GamePadManager.Singleton.SetVibration(.5f, .5f, .1f);
				Direction = (m_initialOwner.PositionColliderBounds.center - this.Position).normalized;
				Speed += 4f;
			}

			// FX
			var sendBackFX = m_sendBackPool.GetObject();
			sendBackFX.transform.position = this.Position;
			sendBackFX.SetActive(true);

			// oriente
			var eulerAngles = this.EulerAngles;
			eulerAngles.z = Mathf.Atan2(Direction.y, Direction.x) * Mathf.Rad2Deg;
			this.EulerAngles = eulerAngles;

			// Play audio
			RepelEmitter.Play();
		}

		protected override void impactImpl()
		{
			// FX
			var fx = m_explosionPool.GetObject();
			fx.transform.position = this.Position;
			fx.SetActive(true);

			// Shake
			var cameraShake = ActionPool<CameraShakeAction>.GetAction();
			cameraShake.Target = GameManager.Singleton.MainCamera;
			cameraShake.Amount = Vector2.one;
			cameraShake.Duration = .3f;
			cameraShake.Start();

			// Desactivation
			m_isAlive = false;
			this.gameObject.SetActive(false);
		}

		private void OnTriggerEnter2D(Collider2D collider)
		{
			if (!triggerEnterEnabled) { return; }
			checkSendBack(collider);
		}

		private void OnTriggerStay2D(Collider2D collider)
		{
			if (!triggerStayEnabled) { return; }
			checkSendBack(collider);
		}

		private void checkSendBack(Collider2D collider)
		{
			WeaponCollider weaponCollider;
			// Only a shot still held by its first owner can be batted back, and only by a listed
			// weapon that is both attacking and activated.
			if (Owner == m_initialOwner &&
				Pankapu.Helper.ColliderUtils.TryGetWeaponCollider(collider, out weaponCollider) &&
				Array.IndexOf(Weapons, weaponCollider.Weapon.WeaponID) != -1 && weaponCollider.Weapon.IsAttacking && weaponCollider.Weapon.IsActivated)
			{
				var action = ActionPool<ProjectileSendBackAction>.GetAction();
				action.Weapon = this;
				action.SendBackSource = weaponCollider.Weapon.Owner;
				action.Start();
			}
		}

	}
}
