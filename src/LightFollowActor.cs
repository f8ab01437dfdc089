/*
 * Moves a light sprite to follow an Actor on selected axes and fades its alpha in or out. Fades
 * start when the target's spawn or despawn begins, or on enable if the target has already spawned.
 * Spawn and despawn events arrive through the global EventDispatcher while the component is
 * enabled. LateRun moves the alpha along the active easing curve and then places the light at the
 * target's position plus the offset.
 */
using UnityEngine;

using Pankapu.Helper;

namespace Pankapu 
{
	[ExecuteInEditMode()]
	public class LightFollowActor : GameElement
	{
		public Actor Target;

		public SpriteRenderer Renderer;

		public bool FollowX = true;
		public bool FollowY = true;
		public bool FollowZ = false;

		public Vector3 TargetOffset;

		public float FadeInDuration = 0.25f;
		public Math.EEasingType FadeInEasing = Math.EEasingType.CubicIn;

		public float FadeOutDuration = 0.25f;
		public Math.EEasingType FadeOutEasing = Math.EEasingType.CubicIn;
		
		private bool m_fadeTimerEnabled;

		private float m_fadeTimerProgress = 0f;
		private float m_fadeTimerDuration = 0;

		private float m_fadeStartValue;
		private float m_fadeModifierValue;

		private Math.EEasingType m_fadeEasing;

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Target = null;

			Renderer = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			// The light always starts enabled as fully transparent, so a fade-in runs from zero.
			Color color = Renderer.color;
			color.a = 0;
			Renderer.color = color;

			EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Display, OnSpawnStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Display, OnDespawnStartEventHandler);

			// A spawn that began before this component was enabled would otherwise be missed,
			// because its SpawnStart event has already been sent.
			if (Target.HasSpawned || Target.IsSpawning)
			{
				fadeIn();
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Display, OnSpawnStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Display, OnDespawnStartEventHandler);
		}

		public override bool HasLateRun
		{
			get { return true; }
		}

		public override void LateRun()
		{
			base.LateRun();

			if (m_fadeTimerEnabled)
			{
				m_fadeTimerProgress += Time.deltaTime;

				Color color = Renderer.color;

				// Ease goes from m_fadeStartValue to m_fadeStartValue plus m_fadeModifierValue.
				// For example, a fade-in from alpha 0.4 has a modifier of 0.6 and ends at 1.
				color.a = Math.Ease(m_fadeEasing, m_fadeTimerProgress, m_fadeStartValue, m_fadeModifierValue, m_fadeTimerDuration, true);

				Renderer.color = color;

				// The timer is switched off only after progress passes the duration, so the last
				// frame is evaluated at or beyond the end of the curve.
				if (m_fadeTimerProgress > m_fadeTimerDuration)
				{
					m_fadeTimerEnabled = false;
				}
			}

			updatePosition();
		}

		private void updatePosition()
		{
			// The offset is added only on followed axes; an unfollowed axis keeps its own position.
			this.Position = new Vector3(
				FollowX ? Target.Position.x + TargetOffset.x : this.Position.x,
				FollowY ? Target.Position.y + TargetOffset.y : this.Position.y,
				FollowZ ? Target.Position.z + TargetOffset.z : this.Position.z
			);
		}

		private void OnSpawnStartEventHandler(PankapuEventArgs args)
		{
			SpawnStartEvent e = args.Event as SpawnStartEvent;
			// Events for every actor reach this handler, so only those for the followed target
			// act.
			if (e.Target == Target)
			{
				fadeIn();
			}
		}

		private void OnDespawnStartEventHandler(PankapuEventArgs args)
		{
			DespawnStartEvent e = args.Event as DespawnStartEvent;
			if (e.Target == Target)
			{
				fadeOut();
			}
		}

		private void fadeIn()
		{
			// Starting from the current alpha lets a fade-in interrupt a fade-out part-way without
			// a jump.
			m_fadeStartValue = Renderer.color.a;
			m_fadeModifierValue = 1 - m_fadeStartValue;

			m_fadeTimerEnabled = true;
			m_fadeTimerProgress = 0;
			m_fadeTimerDuration = FadeInDuration;
			m_fadeEasing = FadeInEasing;
		}

		private void fadeOut()
		{
			m_fadeStartValue = Renderer.color.a;
			// A negative change equal to the current alpha makes the curve end at 0. For example,
			// from 0.7 the modifier is -0.7.
			m_fadeModifierValue = -m_fadeStartValue;

			m_fadeTimerEnabled = true;
			m_fadeTimerProgress = 0;
			m_fadeTimerDuration = FadeOutDuration;
			m_fadeEasing = FadeOutEasing;
		}
	}
}
