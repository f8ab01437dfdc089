/*
 * Runs a timed ray attack for one weapon, driven by dispatcher events. AttackStart spawns one
 * display per Rays entry and starts a warning timer; once that timer exceeds WarningDuration, Run
 * activates the weapon. The resulting WeaponActivation event starts the attack timer, shakes the
 * camera, lights the displays and applies hits. After AttackDuration, Run ends the attack, and
 * AttackEnd or WeaponDesactivation clears the displays through disableRay. Handlers are registered
 * in OnEnable and removed in OnDisable.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pankapu
{
	public class GangreynBossRay : GameElement
	{
		/// <summary>
		/// Class for rays.
		/// </summary>
		[System.Serializable]
		public class RayDisplay
		{
			public Transform StartPosition;
			public Vector2 Direction;
			public Vector2 Size;
		}

		public ActivableWeapon Weapon;
		public Collider2D[] Colliders;
		public RayDisplay[] Rays;
		public float WarningDuration = 1f;
		public float AttackDuration = 1f;
		
		/// <summary>
		/// Displays spawned for the current attack; disableRay empties this list before each new
		/// attack is set up.
		/// </summary>
		private List<GangreynBossRayDisplay> m_spawnedRays = new List<GangreynBossRayDisplay>();

		private bool m_activationTimerEnabled;
		private float m_activationTimer;
		private bool m_attackTimerEnabled;
		private float m_attackTimer;

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Weapon = null;
			Colliders = null;
			Rays = null;
			m_spawnedRays = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, onAttackStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, onAttackEndEventHandler); 
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponActivation, EventDispatcher.EPriority.Display, onWeaponActivationEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponDesactivation, EventDispatcher.EPriority.Display, onWeaponDesactivationEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, onAttackStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, onAttackEndEventHandler); 
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponActivation, EventDispatcher.EPriority.Display, onWeaponActivationEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponDesactivation, EventDispatcher.EPriority.Display, onWeaponDesactivationEventHandler);
		}

		public override void Run() 
		{
			base.Run();

			if (m_activationTimerEnabled)
			{
				m_activationTimer += Time.deltaTime;
				// Strict comparison: with WarningDuration 1, activation fires on the first frame
				// where more than one second has accumulated.
				if (m_activationTimer > WarningDuration)
				{
					Weapon.Activate(0f);
					m_activationTimerEnabled = false;
				}
			}

			if (m_attackTimerEnabled)
			{
				m_attackTimer += Time.deltaTime;
				if (m_attackTimer > AttackDuration)
				{
					Weapon.EndAttack(false);
					m_attackTimerEnabled = false;
				}
			}
		}

		private void onAttackStartEventHandler(PankapuEventArgs args)
		{
			var evt = args.Event as AttackStartEvent;
			if (evt.Weapon == Weapon)
			{
				// Remove old
				disableRay();

				// Setup new
				m_activationTimerEnabled = true;
				// The disableRay call above also stops both timers, so a restarted attack begins
				// with a fresh warning phase.
				m_activationTimer = 0;
				for (var i = 0; i < Rays.Length; i++)
				{
					var ray = Rays[i];

					// The index i is passed as a sorting order, and the manager multiplies it by
					// the renderer count, so each ray draws in its own band. SetParent with true
					// keeps the world position while making the display follow its start
					// transform.
					var display = GangreynBossRayDisplayManager.Singleton.Spawn(ray.StartPosition.position, ray.Direction, ray.Size, WarningDuration, i);
					display.CachedTransform.SetParent(ray.StartPosition, true);
					m_spawnedRays.Add(display);
				}
			}
		}

		private void onAttackEndEventHandler(PankapuEventArgs args)
		{
			var evt = args.Event as AttackEndEvent;
			if (evt.Weapon == Weapon)
			{
				disableRay();
			}
		}

		private void onWeaponActivationEventHandler(PankapuEventArgs args)
		{
			var evt = args.Event as WeaponActivationEvent;
			if (evt.Weapon == Weapon)
			{
				// Attack is now
				m_attackTimerEnabled = true;
				m_attackTimer = 0f;

				// Shake
				var cameraShake = ActionPool<CameraShakeAction>.GetAction();
				cameraShake.Target = GameManager.Singleton.MainCamera;
				cameraShake.Amount = new Vector2(.1f, .1f);
				cameraShake.Duration = 1f;
				cameraShake.Start();

				// Enable rays.
				for (var i = 0; i < m_spawnedRays.Count; i++)
				{
					m_spawnedRays[i].Activate();
				}

				// Check hit
				var shmups = FindObjectsOfType<Shmup>();
				// Hits are tested once, at activation. Each Shmup touching any collider gets a
				// LifePoints Set with base modifier 0, and break stops a second hit through
				// another collider.
				foreach (var shmup in shmups)
				{
					for (var i = 0; i < Colliders.Length; i++)
					{
						var collider = Colliders[i];
						if (collider.IsTouching(shmup.PositionCollider.Collider))
						{
							var featureChangeAction = ActionPool<FeatureChangeAction>.GetAction();
							featureChangeAction.FeatureType = EFeatureType.LifePoints;
							featureChangeAction.Operation = EOperationType.Set;
							featureChangeAction.Reason = EFeatureChangeReason.AttackHit;
							featureChangeAction.Weapon = this.Weapon;
							featureChangeAction.BaseModifier = 0f;
							featureChangeAction.Target = shmup;
							featureChangeAction.Source = Weapon.Owner;
							featureChangeAction.Start();
							break;
						}
					}
				}
			}
		}

		private void onWeaponDesactivationEventHandler(PankapuEventArgs args)
		{
			var evt =  args.Event as WeaponDesactivationEvent;
			if (evt.Weapon == Weapon)
			{
				disableRay();
			}
		}

		private void disableRay()
		{
			// Stopping both timers keeps Run from activating or ending the weapon after the rays
			// are gone. Clearing the list keeps each display from being deactivated again on the
			// next call.
			m_activationTimerEnabled = false;
			m_attackTimerEnabled = false;
			for (var i = 0; i < m_spawnedRays.Count; i++)
			{
				m_spawnedRays[i].Deactivate();
			}
			m_spawnedRays.Clear();
		}
	}
}
