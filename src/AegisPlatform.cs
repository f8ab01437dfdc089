using UnityEngine;
using System;

namespace Pankapu
{
	/// <summary>
	/// Specific platform only enabled with a specific aegis.
	/// </summary>
	public class AegisPlatform : MovingGround
	{

		/// <summary>
		/// Platform state change event handler for StateChange event.
		/// </summary>
		public event EventHandler StateChanged;

		/// <summary>
		/// The collider.
		/// </summary>
		public Collider2D Collider;

		/// <summary>
		/// Aegis for enabling the platform.
		/// </summary>
		public EAegisType Aegis = EAegisType.Bravery;

		/// <summary>
		/// Flag for having spawn start listener.
		/// </summary>
		private bool m_hasSpawnListener;

		/// <summary>
		/// The event arguments.
		/// </summary>
		private EventArgs m_eventArgs = new EventArgs();

		/// <summary>
		/// Called when enabled.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();         
			// The aegis listener stays registered for as long as the component is enabled.
			EventDispatcher.Singleton.addEventHandler(EEventType.AegisChangeApply, EventDispatcher.EPriority.Condition, onAegisChangeEventHandler);
			// Before the player has spawned there is no aegis to compare against, so the check is
			// deferred until the player's SpawnStart.
			if (!Player.Singleton || !Player.Singleton.HasSpawned)
			{
				m_hasSpawnListener = true;
				EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Condition, onSpawnStartEventHandler);
			}
			else
			{
				checkAegis();            
			}
		}

		/// <summary>
		/// Called when dissabled.
		/// </summary>
		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.AegisChangeApply, EventDispatcher.EPriority.Condition, onAegisChangeEventHandler);
			if (m_hasSpawnListener)
			{
				EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Condition, onSpawnStartEventHandler);
				m_hasSpawnListener = false;
			}
		}

		/// <summary>
		/// Called on aegis change event handler.
		/// </summary>
		/// <param name="args">Arguments.</param>
		private void onAegisChangeEventHandler(PankapuEventArgs args)
		{
			checkAegis();
		}

		/// <summary>
		/// Called on spawn start event handler.
		/// </summary>
		/// <param name="args">Arguments.</param>
		private void onSpawnStartEventHandler(PankapuEventArgs args)
		{
			SpawnStartEvent spawnStartEvent = args.Event as SpawnStartEvent;
			// Spawn events for other targets are ignored; the listener is removed after the first
			// player spawn.
			if (spawnStartEvent.Target == Player.Singleton)
			{
				checkAegis();
				if (m_hasSpawnListener)
				{
					EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Condition, onSpawnStartEventHandler);
					m_hasSpawnListener = false;
				}
			}
		}

		/// <summary>
		/// Check current aegis for enabling.
		/// </summary>
		private void checkAegis()
		{
			// The collider is on only while the main character's aegis matches. StateChanged fires
			// only on an actual transition.
			bool shouldBeActivated = Aegis == GameManager.Singleton.MainCharacter.CurrentAegisType;
			if (!shouldBeActivated)
			{
				if (Collider.enabled)
				{
					Collider.enabled = false;
					ClearGroundedElements();
					if (StateChanged != null)
					{
						StateChanged(this, m_eventArgs);
					}
				}
			}
			else if (!Collider.enabled)
			{
				Collider.enabled = true;
				if (StateChanged != null)
				{
					StateChanged(this, m_eventArgs);
				}            
			}
		}
	}
}
