/*
 * Plays an explosion animation when this weapon's attack starts, then turns its hit collider on
 * for a fixed time once the animation raises a Spine event. On enable it subscribes to the
 * dispatcher's preparation and attack-start events at display priority. Preparation start shows
 * and plays the zone effect, and preparation end stops it. Attack start shows the Spine skeleton
 * and plays its explosion animation. The skeleton's first Spine event resets the timer, activates
 * the collider, shows the explosion objects and shakes the camera, and Run deactivates the
 * collider once the timer passes ColliderActivationDuration.
 */
using UnityEngine;

namespace Pankapu
{
	/// Handles the behaviour of the Bravery's Explosion.
	public class BraveryExplosion : HittingWeapon
	{
		public Spine.Unity.SkeletonAnimation ExplosionFX;
		public AnimatorController Explosions;
		public float ColliderActivationDuration;
		public ParticleSystemController ZoneFX;

		/// <summary>
		/// Seconds since the collider was activated. It is reset to zero in onExplosionFXEvent and
		/// compared against ColliderActivationDuration in Run.
		/// </summary>
		protected float m_colliderActivationTimer;

		protected override void OnDestroy()
		{
			base.OnDestroy();

			ExplosionFX = null;
			// Explosions may already be destroyed at this point, so the handler is unhooked only
			// while the reference is still live.
			if (Explosions)
			{
				Explosions.Disabled -= onExplosionsDisabledEventHandler;
			}
			Explosions = null;
			ZoneFX = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			Explosions.Disabled += onExplosionsDisabledEventHandler;
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Display, onAttackPreparationStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Display, onAttackPreparationEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, OnAttackStartEventHandler);
		}
		/// <summary>
		/// Hides the skeleton whenever Explosions raises Disabled, so both visuals go away
		/// together.
		/// </summary>
		private void onExplosionsDisabledEventHandler(object sender, System.EventArgs e)
		{
			ExplosionFX.gameObject.SetActive(false);
		}


		protected override void OnDisable()
		{
			base.OnDisable();
			Explosions.Disabled -= onExplosionsDisabledEventHandler;
			Explosions.gameObject.SetActive(false);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Display, onAttackPreparationStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationEnd, EventDispatcher.EPriority.Display, onAttackPreparationEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, OnAttackStartEventHandler);
		}

		
		public override void Run()
		{
			base.Run();
			
			if (IsActivated)
			{
				m_colliderActivationTimer += Time.deltaTime;
				// The comparison is strictly greater. With a 0.5 s duration and 0.25 s frames the
				// timer reads 0.25, then 0.5 (still on), then 0.75, and the collider turns off on
				// the third frame.
				if (m_colliderActivationTimer > ColliderActivationDuration)
				{
					Desactivate();
				}
			}
		}


		private void onAttackPreparationStartEventHandler(PankapuEventArgs args)
		{
			AttackPreparationStartEvent evt = args.Event as AttackPreparationStartEvent;
			if (evt.Weapon == this)
			{
				ZoneFX.gameObject.SetActive(true);
				ZoneFX.Play();
			}
		}
		private void onAttackPreparationEndEventHandler(PankapuEventArgs args)
		{
			AttackPreparationEndEvent evt = args.Event as AttackPreparationEndEvent;
			if (evt.Weapon == this)
			{
				ZoneFX.Stop();
			}
		}

		private void OnAttackStartEventHandler(PankapuEventArgs args)
		{
			AttackStartEvent evt = args.Event as AttackStartEvent;
			if (evt.Weapon == this)
			{
				// Only the display priority is handled, which is the priority this handler is
				// registered at.
				switch (args.Priority)
				{
					case EventDispatcher.EPriority.Display:
						ExplosionFX.gameObject.SetActive(true);
						ExplosionFX.state.SetAnimation(0, "explosion", false);
						// The handler is added for each attack and removed in onExplosionFXEvent,
						// so only the first Spine event of each explosion activates the collider,
						// whatever that event's name.
						ExplosionFX.state.Event += onExplosionFXEvent;
						break;
				}
			}
		}
		private void onExplosionFXEvent(Spine.TrackEntry trackEntry, Spine.Event e)
		{
			m_colliderActivationTimer = 0f;
			Activate();
			ExplosionFX.state.Event -= onExplosionFXEvent;
			Explosions.gameObject.SetActive(true);
			InSceneSingleton<GameManager>.Singleton.MainCamera.ShakeShakeShake(Vector2.one, 0.25f);
		}
	}
}
