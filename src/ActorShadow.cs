/*
 * Shows or hides a grounded shadow in step with one actor's spawn and despawn events. The renderer
 * is off on enable and turns on at SpawnStart, except for enemies whose spawn ID is "Invoked",
 * which turn on only at SpawnEnd. It turns off at DespawnStart when the actor is dead and at
 * DespawnEnd in every case. IsPlaying forwards the actor's own state to the base class.
 */
using Pankapu;

using UnityEngine;

namespace Pankapu
{
	#region ActorShadow

	public class ActorShadow : GroundedElementShadow
	{
		#region Fields
		public Actor Actor;
		#endregion

		#region Properties
		public override bool IsPlaying
		{
			get
			{
				return Actor.IsPlaying;
			}
		}
		#endregion

		#region Methods
		protected override void Awake()
		{
			base.Awake();
			// Target is assigned after base.Awake returns, so the base Awake itself runs before
			// Target is set from Actor.
			Target = Actor;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			// The shadow stays hidden until a spawn event for this actor arrives.
			Renderer.enabled = false;

			EventDispatcher.Singleton.addEventHandler( EEventType.SpawnStart, EventDispatcher.EPriority.Display, OnSpawnStartEventHandler );
			EventDispatcher.Singleton.addEventHandler( EEventType.SpawnEnd, EventDispatcher.EPriority.Display, OnSpawnEndEventHandler );
			EventDispatcher.Singleton.addEventHandler( EEventType.DespawnStart, EventDispatcher.EPriority.Display, OnDespawnStartEventHandler );
			EventDispatcher.Singleton.addEventHandler( EEventType.DespawnEnd, EventDispatcher.EPriority.Display, OnDespawnEndEventHandler );
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler( EEventType.SpawnStart, EventDispatcher.EPriority.Display, OnSpawnStartEventHandler );
			EventDispatcher.Singleton.removeEventHandler( EEventType.SpawnEnd, EventDispatcher.EPriority.Display, OnSpawnEndEventHandler );
			EventDispatcher.Singleton.removeEventHandler( EEventType.DespawnStart, EventDispatcher.EPriority.Display, OnDespawnStartEventHandler );
			EventDispatcher.Singleton.removeEventHandler( EEventType.DespawnEnd, EventDispatcher.EPriority.Display, OnDespawnEndEventHandler );
		}

		#endregion

		#region Events

		void OnSpawnStartEventHandler( PankapuEventArgs args )
		{
			var actorEvt = args.Event as SpawnStartEvent;
			if ( actorEvt.Target == Actor )
			{
				// Invoked enemies are excluded here and handled in the SpawnEnd handler, so their
				// shadow appears only once spawning finishes.
				if ( !( Actor.ActorType == EActorType.Enemy && actorEvt.SpawnID == "Invoked" ) )
				{
					Renderer.enabled = true;
				}
			}
		}

		void OnSpawnEndEventHandler( PankapuEventArgs args )
		{
			var actorEvt = args.Event as SpawnEndEvent;
			if ( actorEvt.Target == Actor )
			{
				if ( Actor.ActorType == EActorType.Enemy && actorEvt.SpawnID == "Invoked" )
				{
					Renderer.enabled = true;
				}
			}
		}

		void OnDespawnStartEventHandler( PankapuEventArgs args )
		{
			var actorEvt = args.Event as DespawnStartEvent;
			// A despawn of a living actor keeps the shadow visible until DespawnEnd.
			if ( actorEvt.Target == Actor && actorEvt.Target.IsDead )
			{
				Renderer.enabled = false;
			}
		}

		void OnDespawnEndEventHandler( PankapuEventArgs args )
		{
			var actorEvt = args.Event as DespawnEndEvent;
			if ( actorEvt.Target == Actor )
			{
				Renderer.enabled = false;
			}
		}
		#endregion
	}

	#endregion
}
