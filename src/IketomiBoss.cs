/*
 * Runs the boss's phased fight, in which all hands share one life pool that is created in Awake
 * with Hands[0] as owner and the other hands added. Dispatcher events drive the flow. A hand
 * killed by damage drops a life orb. A hand starting to despawn pauses StateController. A hand
 * finishing its despawn ends the phase and advances the animator. If states remain, Run counts a
 * respawn delay, then resets the pool for the new state and respawns the hands. On the last state,
 * the camera pans and zooms and the ActorController component is enabled for the final phase.
 */
using System;
using UnityEngine;

namespace Pankapu
{
	public class IketomiBoss : Actor, IBoss
	{
		#region Variables

		// Laser //

		public IketomiBossProjectileThrower ProjectileThrower;
		public HittingWeapon Laser;
		public IketomiBossStateController StateController;
		public IketomiHand[] Hands;
		public GravityGameElement LifeOrbPrefab;
		/// <summary>
		/// Start life for each state, indexed by StateController.CurrentState, so it needs an entry
		/// for every state index reached.
		/// </summary>
		public int[] LifePoints = { 2000, 2500, 3000 };
		public float RespawnDuration = 3f;

		private MonoBehaviourPool<GravityGameElement> m_lifeOrbPool;

		// Planet //

		[Header( "Planet" )]
		public CircleCollider2D PlanetCollider;
		public Transform PlanetTransform;

		/// <summary>
		/// True while waiting between a finished phase and the respawn of the hands; it also blocks
		/// a second hand's despawn from ending the same phase twice.
		/// </summary>
		private bool m_respawnTimerEnabled;
		private float m_respawnTimer;

		// Controller //

		private bool m_controllerEnabled;
		#endregion


		#region MonoBehaviour methods

		protected override void Awake()
		{
			base.Awake();

			this.m_lifeOrbPool = new MonoBehaviourPool<GravityGameElement>( this.LifeOrbPrefab, 1, true );
			// Hands must hold at least one hand, because the shared pool is built around Hands[0].
			this.LifePointsFeature = new LifePointsFeature( this.Hands[0] );
			for( var i = 1; i < this.Hands.Length; i++ )
			{
				this.LifePointsFeature.Owners.Add( this.Hands[i] );
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			EventDispatcher.Singleton.addEventHandler( EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, onLifePointsChangeEventHandler );
			EventDispatcher.Singleton.addEventHandler( EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler );
			EventDispatcher.Singleton.addEventHandler( EEventType.DespawnEnd, EventDispatcher.EPriority.Condition, onDespawnEndEventHandler );
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			EventDispatcher.Singleton.removeEventHandler( EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, onLifePointsChangeEventHandler );
			EventDispatcher.Singleton.removeEventHandler( EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler );
			EventDispatcher.Singleton.removeEventHandler( EEventType.DespawnEnd, EventDispatcher.EPriority.Condition, onDespawnEndEventHandler );
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			this.ProjectileThrower = null;
			this.Laser = null;
			this.StateController = null;
			this.Hands = null;
			this.LifePoints = null;
			this.LifeOrbPrefab = null;
			if( this.m_lifeOrbPool != null )
			{
				this.m_lifeOrbPool.Destroy();
				this.m_lifeOrbPool = null;
			}
			this.PlanetCollider = null;
			this.PlanetTransform = null;
			// LifePointsFeature is used without a null check here, so this relies on Awake having
			// created it.
			this.LifePointsFeature.Uninitialize();
			this.LifePointsFeature = null;
		}
		#endregion


		#region Actor implementation

		public override EActorID ActorID { get { return EActorID.IketomiBoss; } }

		public override EActorType ActorType { get { return EActorType.Enemy; } }

		#endregion


		#region IBoss implementation

		public LifePointsFeature LifePointsFeature { get; set; }
		public int MaxLifePoints { get { return this.LifePointsFeature.MaxValue; } }
		/// <summary>
		/// Current life divided by max in floating point; for example, 1250 of 2500 gives 0.5.
		/// </summary>
		public float LifeBarProgress { get { return ( float )this.LifePointsFeature.Value / ( float )this.LifePointsFeature.MaxValue; } }
		public override bool IsDead { get { return this.LifePointsFeature.Value <= 0; } }

		#endregion


		#region ActorController methods

		protected override void Initialize()
		{
			// With the defaults, state 0 starts the shared pool at 2000 and state 2 at 3000.
			this.LifePointsFeature.Initialize( this.LifePoints[this.StateController.CurrentState], int.MinValue, this.LifePoints[this.StateController.CurrentState] );
		}

		public override void Run()
		{
			base.Run();

			if( this.m_respawnTimerEnabled )
			{
				this.m_respawnTimer += Time.deltaTime;
				// The check is strictly greater than, so with the default 3 s the respawn fires on
				// the first frame past 3 s.
				if( this.m_respawnTimer > this.RespawnDuration )
				{
					// Clearing the flag first makes the respawn run once, and it lets the next
					// hand despawn end a phase again.
					this.m_respawnTimerEnabled = false;
					this.StateController.enabled = true;
					this.LifePointsFeature.Initialize( this.LifePoints[this.StateController.CurrentState], int.MinValue, this.LifePoints[this.StateController.CurrentState] );
					for( var i = 0; i < this.Hands.Length; i++ )
					{
						// Hands[0] respawns at x = 35 and every other hand at x = -35, all facing
						// right.
						var position = new Vector3( i == 0 ? 35f : -35f, 0, 0 );
						var hand = this.Hands[i];
						hand.Position = position;
						hand.LookingToTheRight = true;
						// The hands are bound again to the planet's circle gravity, staying
						// outside it, before they are spawned.
						var gravityBehaviour = hand.GetComponent<CircleGravityBehaviour>();
						gravityBehaviour.CircleCollider = this.PlanetCollider;
						gravityBehaviour.CircleColliderTransform = this.PlanetTransform;
						gravityBehaviour.InsideCircle = false;

						var spawnAction = ActionPool<SpawnAction>.GetAction();
						spawnAction.Target = hand;
						spawnAction.InstantSpawn = true;
						spawnAction.Position = position;
						// The spawn is instant and does not warp to ground, so each hand appears
						// exactly at the position set above.
						spawnAction.WarpToGround = false;
						spawnAction.Start();
					}
				}
			}
		}

		#endregion


		#region Private methods

		protected override void despawnEndImpl( DespawnEndEvent e )
		{
			base.despawnEndImpl( e );

			// The pool is torn down only if the boss despawns with life at or below zero.
			if( this.IsDead )
			{
				this.LifePointsFeature.Uninitialize();
			}
		}
		#endregion


		#region Events

		private void onDespawnStartEventHandler( PankapuEventArgs args )
		{
			var e = args.Event as DespawnStartEvent;

			// Any hand starting to despawn stops the state controller; it is re-enabled only by
			// the respawn in Run.
			if( e.Target.ActorID == EActorID.IketomiHand )
			{
				this.StateController.enabled = false;
			}
		}

		private void onDespawnEndEventHandler( PankapuEventArgs args )
		{
			var e = args.Event as DespawnEndEvent;

			// The guard lets only the first hand despawn of a phase through. Later despawns are
			// ignored while the respawn timer runs, and again once the final phase has begun.
			if( e.Target.ActorID == EActorID.IketomiHand && !this.m_respawnTimerEnabled && !this.m_controllerEnabled )
			{
				this.LifePointsFeature.Uninitialize();
				this.StateController.Clear();
				this.GetComponent<IketomiBossAnimator>().NextState();

				// With three states, a despawn in state 0 moves to 1, one in state 1 moves to 2,
				// and one in state 2 takes the final branch below.
				if( this.StateController.CurrentState < this.StateController.States.Length - 1 )
				{
					this.m_respawnTimerEnabled = true;
					this.m_respawnTimer = 0;
					this.StateController.NextState();
				}
				else
				{
					var zoomAction = ActionPool<CameraTranslationAction>.GetAction();
					zoomAction.Destination = new Vector2( 0f, 8f );
					zoomAction.Duration = 5.0f;
					zoomAction.EasingType = Pankapu.Helper.Math.EEasingType.CubicInOut;
					zoomAction.Target = InSceneSingleton<GameManager>.Singleton.MainCamera;
					zoomAction.Start();

					var camAction = ActionPool<CameraForcedZoomAction>.GetAction();
					camAction.Target = InSceneSingleton<GameManager>.Singleton.MainCamera;
					camAction.Zoom = 0.39130434f;
					// The zoom speed is the remaining gap between the size ratio and Zoom, divided
					// by 5, so the zoom covers that gap over about the same 5 s as the pan.
					camAction.Speed = Mathf.Abs( camAction.Target.InitialOrthographicSize / camAction.Target.Camera.orthographicSize - camAction.Zoom ) / 5f;
					camAction.Easing = Pankapu.Helper.Math.EEasingType.CubicInOut;
					camAction.Start();

					this.GetComponent<ActorController>().enabled = true;
					// This marks the final phase as started, so later hand despawns no longer
					// reach this block.
					this.m_controllerEnabled = true;
				}
			}
		}

		private void onLifePointsChangeEventHandler( PankapuEventArgs args )
		{
			var e = args.Event as LifePointsChangeEvent;

			var owner = e.Target as Actor;
			// An orb drops only on a damaging change (negative Modifier) to a hand that then
			// reports IsDead; the implicit bool test also rejects a Target that is not an Actor.
			if( owner && owner.ActorID == EActorID.IketomiHand && owner.IsDead && e.Modifier < 0f )
			{
				var lifeOrb = this.m_lifeOrbPool.GetObject();
				// The orb is switched to circle gravity around the planet, outside it, and placed
				// at the dead hand's position before it is activated.
				lifeOrb.GravityBehaviourSelector.SelectBehaviour( AbstractGravityBehaviour.EGravityBehaviourType.Circle );
				var gravityBehaviour = lifeOrb.GetComponent<CircleGravityBehaviour>();
				gravityBehaviour.CircleCollider = this.PlanetCollider;
				gravityBehaviour.CircleColliderTransform = this.PlanetTransform;
				gravityBehaviour.InsideCircle = false;
				lifeOrb.transform.position = owner.Position;
				lifeOrb.gameObject.SetActive( true );
			}
		}
		#endregion
	}
}
