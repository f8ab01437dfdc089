/*
 * Moves a MudjinShoot along a track. SpawnStart for this actor enables the track follower at its
 * start and listens for the end, and reaching the end despawns the actor at once. DespawnStart
 * turns the follower off and stops listening. compute keeps the actor moving every frame.
 */
using System;
using UnityEngine;

namespace Pankapu
{
	public class MudjinShootController : ActorController
	{
		private MudjinShoot m_actor;

		public FlyingActorBehaviour Behaviour;

		protected override void Awake()
		{
			base.Awake();
			m_actor = (Target as MudjinShoot);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			m_actor = null;
			Behaviour = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Condition, onSpawnStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			
			EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Condition, onSpawnStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
		}

		protected override void initializeVars()
		{
		}

		private void onSpawnStartEventHandler(PankapuEventArgs args)
		{
			SpawnStartEvent e = (args.Event as SpawnStartEvent);
			if (e.Target == m_actor)
			{
				Behaviour.TrackFollower.enabled = true;
				Behaviour.TrackFollower.SetAtInitialPosition();
				// Subscribed per spawn and removed in onDespawnStartEventHandler, so only one
				// handler is attached while the actor is alive.
				Behaviour.TrackFollower.EndReached += onEndReachedEventHandler;
			}
		}

		private void onDespawnStartEventHandler(PankapuEventArgs args)
		{
			DespawnStartEvent e = (args.Event as DespawnStartEvent);
			if (e.Target == m_actor)
			{
				Behaviour.TrackFollower.enabled = false;
				Behaviour.TrackFollower.EndReached -= onEndReachedEventHandler;
			}
		}

		private void onEndReachedEventHandler(object sender, EventArgs e)
		{
			// This despawn leaves the actor alive, so MudjinShootCanvas treats it as a miss and
			// resets the combo.
			m_actor.StartInstantDespawn();
		}

		protected override void compute(float deltaTime)
		{
			if (!m_actor.IsMoving)
			{
				// There is no idle state: whenever movement has stopped, it is restarted.
				m_actor.StartMovement();
			}

			if (m_actor.IsMoving)
			{
				// The x sign follows orientation and y is kept.
				Behaviour.SpeedFactor = new Vector2(m_actor.LookingToTheRight ? 1f : -1f, Behaviour.SpeedFactor.y);
			}
			else
			{
				Behaviour.SpeedFactor = new Vector2(0f, 0f);
			}
		}
	}
}
