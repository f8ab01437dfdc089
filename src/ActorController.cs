/*
 * Base for per-actor logic that runs each frame in the pre-run phase, but only once its target has
 * started spawning and the subclass variables are initialized. On enable, a target that has not
 * spawned and is not spawning makes the controller wait for that target's SpawnStart, which resets
 * the delay timer and calls initializeVars. A DespawnStart for the dead target clears the
 * initialized flag and listens for spawning again, so each respawn reinitializes. PreRun adds
 * scaled frame time and calls compute only once DelayDuration has passed.
 */
using Pankapu;

namespace Pankapu
{
	#region ActorController

	public abstract class ActorController : GameElement
	{
		#region Fields

		public Actor Target;

		private bool m_hasSpawnStartListener;

		private float m_delayTimer;

		private bool  m_varsInitialized;

		#endregion

		#region Properties

		public float DelayDuration { get; set; }

		#endregion

		#region Virtual methods

		protected abstract void compute(float deltaTime);

		protected abstract void initializeVars();

		#endregion

		#region Methods

		protected override void OnEnable()
		{
			base.OnEnable();
			if ( !m_varsInitialized )
			{
				if ( !Target.HasSpawned && !Target.IsSpawning )
				{
					addSpawnListener();
				}
				else
				{
					initVars();
				}
			}

			EventDispatcher.Singleton.addEventHandler( EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler );
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			removeSpawnListener();

			EventDispatcher.Singleton.removeEventHandler( EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler );
		}

		#endregion

		#region Methods

		private void addSpawnListener()
		{
			// The flag keeps the handler from being registered twice, for example when a dead
			// target despawns while the controller is already waiting.
			if ( !m_hasSpawnStartListener )
			{  
				EventDispatcher.Singleton.addEventHandler( EEventType.SpawnStart, EventDispatcher.EPriority.Indicator, OnSpawnStartEventHandler );

                m_hasSpawnStartListener = true;
            }
		}

		private void removeSpawnListener()
		{
			if ( m_hasSpawnStartListener )
			{
				EventDispatcher.Singleton.removeEventHandler( EEventType.SpawnStart, EventDispatcher.EPriority.Indicator, OnSpawnStartEventHandler );

				m_hasSpawnStartListener = false;
			}
		}

		private void onDespawnStartEventHandler( PankapuEventArgs args )
		{
			var e = args.Event as DespawnStartEvent;
			// Only a despawn of a dead target resets state; other despawns keep the current
			// variables.
			if ( Target.Equals(e.Target) && Target.IsDead )
			{
				m_varsInitialized = false;
				addSpawnListener();
			}
		}

		private void OnSpawnStartEventHandler( PankapuEventArgs args )
		{
            var e = args.Event as SpawnStartEvent;

			if ( e.Target == Target )
			{
				m_delayTimer = 0f;
				initVars();

				removeSpawnListener();
			}
		}

		#endregion

		#region GameElement

		public override bool HasPreRun
		{
			get
			{
				return true;
			}
		}

		public override void PreRun()
		{
			base.PreRun();

			if ( Target.IsInGame && !Target.IsFreezing )
			{
				// Scaled by the target's own TimeScale, so at 0.5 the delay advances at half speed
				// and compute receives half the frame time.
				var deltaTime = UnityEngine.Time.deltaTime * Target.TimeScale;

				m_delayTimer += deltaTime;

				// Strict comparison: with DelayDuration 0, compute runs on the first frame whose
				// scaled delta is positive, and a frame with zero scale adds nothing.
				if ( m_delayTimer > DelayDuration )
				{
					compute( deltaTime );
				}
			}
		}
		#endregion

		#region Vars

		private void initVars()
		{
			m_varsInitialized = true;
			initializeVars();
		}

		#endregion
	}

	#endregion
}
