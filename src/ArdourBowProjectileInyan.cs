/*
 * Extends the arrow so that an arrow that damaged an actor before impact also plays an explosion
 * sound and turns on a lethal zone with particles. While those particles are active, the base
 * impact-effect callback does not end the projectile. Instead, the particles' Disabled event calls
 * end, which also turns the zone off. Weapon hit events from the dispatcher record whether this
 * arrow dealt damage. Sending the arrow back retargets the zone at the player.
 */
using System;
using Pankapu.Helper;
using UnityEngine;

namespace Pankapu
{
	public class ArdourBowProjectileInyan : ArdourBowProjectile
	{
		#region Fields

		[Header ("Inyan")]
		public LethalZone LethalZone;
		public ParticleSystemController LethalZoneParticles;
		public float LethalZoneRelativeDamages;

		[Header ("Sounds")] 
		public FMODUnity.StudioEventEmitter ExplosionEmitter;

		/// <summary>
		/// Set by onWeaponHitEventHandler when this projectile deals damage, and reset in
		/// Initialize.
		/// </summary>
		bool m_hasHitActor;

		#endregion

		#region Properties

		/// <summary>
		/// True only while the particles are inactive, so the base impact effect ends the
		/// projectile only when no lethal zone is running.
		/// </summary>
		public override bool StopAfterImpactFX { get { return !LethalZoneParticles.gameObject.activeSelf; } }

		#endregion

		#region Projectile Behavior

		protected override void OnDestroy ()
		{
			base.OnDestroy ();
			LethalZone = null;
			LethalZoneParticles = null;
			ExplosionEmitter = null;
		}
		public override void Initialize ()
		{
			base.Initialize ();
			m_hasHitActor = false;
			LethalZone.Target = EActorType.Enemy;
			// Zone damage scales from the source value. For example, a value of 20 with a factor
			// of 0.5 rounds to 10 per hit.
			LethalZone.DamagesPerHit = Mathf.RoundToInt (RelativeDamagesSource.Value * LethalZoneRelativeDamages);
		}
		protected override void OnEnable ()
		{
			base.OnEnable ();
			EventDispatcher.Singleton.addEventHandler (EEventType.WeaponHit, EventDispatcher.EPriority.Condition, onWeaponHitEventHandler);
		}
		protected override void OnDisable ()
		{
			base.OnDisable ();
			EventDispatcher.Singleton.removeEventHandler (EEventType.WeaponHit, EventDispatcher.EPriority.Condition, onWeaponHitEventHandler);
		}
	
		protected override void sendBackImpl (Vector3 normal)
		{
			base.sendBackImpl (normal);
			LethalZone.Target = EActorType.Player;
		}
		protected override void impactImpl ()
		{
			base.impactImpl ();
			// When m_out is set, the base has already deactivated the object, so no explosion is
			// started.
			if (m_hasHitActor && !m_out)
			{
				ExplosionEmitter.Play ();
				// Subscribed per explosion and removed in its own handler, so repeated impacts do
				// not stack handlers.
				LethalZoneParticles.Disabled += OnLethalZoneParticlesDisabled;
				LethalZoneParticles.gameObject.SetActive (true);
				LethalZone.enabled = true;
			}
		}
		void OnLethalZoneParticlesDisabled (object sender, EventArgs e)
		{
			LethalZoneParticles.Disabled -= OnLethalZoneParticlesDisabled;
			end ();
		}
		protected override void end ()
		{
			base.end ();
			LethalZoneParticles.gameObject.SetActive (false);
			LethalZone.enabled = false;
		}
		void onWeaponHitEventHandler (PankapuEventArgs args)
		{
			// Uses an as cast, and the next line reads the result without a null check.
			var weaponHitEvent = (args.Event as WeaponHitEvent);
			if (weaponHitEvent.Weapon == this)
			{
				if (weaponHitEvent.WeaponHitType == WeaponHitEvent.EWeaponHitType.Damage)
					m_hasHitActor = true;
			}
		}

		#endregion
	}
}
