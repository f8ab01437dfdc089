/*
 * A gravity-driven crystal turns to face its velocity and ends its attack on touching the ground,
 * a ceiling or a wall ahead. On impact it stops moving, hides its body and plays its impact sound
 * and effect, and it deactivates when that effect raises Disabled.
 */
using UnityEngine;

namespace Pankapu
{
	/// Describes Inyan's Rodeo Crystal behaviour.
	public class BraveryInyanRodeoCrystal : GravityProjectile
	{
		public GameObject Body;
		public ParticleSystemController ImpactFX;
		public FMODUnity.StudioEventEmitter ImpactEmitter;

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Body = null;
			ImpactFX = null;
			ImpactEmitter = null;
		}
		
		public override void Initialize()
		{
			base.Initialize();
			MovementEnabled = true;
			Body.gameObject.SetActive(true);
		}

		public override void PhysicRun()
		{
			base.PhysicRun();

			// Atan2 of the local velocity gives the heading on z. For example, a velocity of (1,
			// 1) gives 45 degrees.
			m_transform.eulerAngles = new Vector3(m_transform.eulerAngles.x, m_transform.eulerAngles.y, Mathf.Atan2(LocalVelocity.y, LocalVelocity.x) * Mathf.Rad2Deg);

			if (GravityBehaviour.CollisionAbove || GravityBehaviour.CollisionForward || IsGrounded)
			{
				EndAttack();
			}
		}
		
		/// <summary>
		/// Left empty, because all movement and impact checks happen in PhysicRun.
		/// </summary>
		public override void RunImpl(float deltaTime)
		{ }
		

		protected override void impactImpl()
		{
			Body.gameObject.SetActive(false);
			ImpactFX.Disabled += OnImpactFXDisabledEventHandler;
			ImpactFX.gameObject.SetActive(true);
			ImpactEmitter.Play();

			MovementEnabled = false;
		}

		private void OnImpactFXDisabledEventHandler(object sender, System.EventArgs e)
		{
			ImpactFX.Disabled -= OnImpactFXDisabledEventHandler;
			gameObject.SetActive(false);
		}
	}
}
