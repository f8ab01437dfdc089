/*
 * Boss enemy actor with a life-points pool, a dizziness invulnerability action and two
 * event-driven damage rules. Initialize fills life points to the configured total and starts the
 * dizziness action, while DespawnStart uninitializes the life points, clears the flames and stops
 * that action. A life change from a SuwataBramble lethal zone is cancelled when less than two
 * seconds have passed since the last accepted one, timed by a counter that Run advances each
 * frame. The weapon-hit handler is registered twice: at Modifier priority it moves the hit
 * position onto the fox's collider, and at Condition priority a BraveryInyanMine hit starts a
 * two-second invulnerability.
 */
using UnityEngine;

using Spine;

namespace Pankapu
{
	#region Fox

	public class Fox : MovableActor, IBoss
	{
		#region Fields

		public int LifePoints = 1500;

		public FoxFlameThrower FlameThrower;

		public FoxFireCircleThrower CircleFireThrower;

		private DizzinessInvulnerabilityAction m_dizzinessInvulnerabilityAction;

		private float m_suwataBrambleInvulnerabilityTimer;

		#endregion

		#region Properties

		public override EActorType ActorType
		{
			get
			{
				return EActorType.Enemy;
			}
		}

		public override EActorID ActorID
		{
			get
			{
				return EActorID.Fox;
			}
		}

		public LifePointsFeature LifePointsFeature { get; protected set; }

		public int MaxLifePoints
		{
			get
			{
				return LifePointsFeature.MaxValue;
			}
		}

		public float LifeBarProgress
		{
			get
			{
				// Current over max as a float, so 750 of 1500 gives 0.5 and a value below zero
				// gives a negative result.
				return LifePointsFeature.Value / (float)LifePointsFeature.MaxValue;
			}
		}

        public override bool IsDead
        {
            get
            {
                // Any value at or below zero counts as dead, not only exactly zero.
                return LifePointsFeature.Value <= 0;
            }
        }

        #endregion

        #region Methods

        protected override void Awake ()
		{
			base.Awake();
			LifePointsFeature = new LifePointsFeature( this );
			m_dizzinessInvulnerabilityAction = new DizzinessInvulnerabilityAction();
			m_dizzinessInvulnerabilityAction.Target = this;
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy();
			FlameThrower = null;
			CircleFireThrower = null;
			LifePointsFeature.Uninitialize();
			LifePointsFeature = null;
			m_dizzinessInvulnerabilityAction.Stop();
			m_dizzinessInvulnerabilityAction = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Validator, onLifePointsChangeEventHandler);
			EventDispatcher.Singleton.addEventHandler( EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, onWeaponHitEventHandler );
			EventDispatcher.Singleton.addEventHandler( EEventType.WeaponHit, EventDispatcher.EPriority.Condition, onWeaponHitEventHandler );
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler( EEventType.LifePointsChange, EventDispatcher.EPriority.Validator, onLifePointsChangeEventHandler );
			EventDispatcher.Singleton.removeEventHandler( EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, onWeaponHitEventHandler );
			EventDispatcher.Singleton.removeEventHandler( EEventType.WeaponHit, EventDispatcher.EPriority.Condition, onWeaponHitEventHandler );
        }

		protected override void Initialize()
		{
			LifePointsFeature.Initialize( LifePoints, int.MinValue, LifePoints );

			m_dizzinessInvulnerabilityAction.Start();

			// Starting the timer at 2 means the first bramble hit after initialization is accepted
			// at once.
			m_suwataBrambleInvulnerabilityTimer = 2f;
		}

		public override void Run ()
		{
			base.Run();

			// The counter uses Time.deltaTime directly, not the actor's TimeScale.
			m_suwataBrambleInvulnerabilityTimer += Time.deltaTime;
		}

		protected override void despawnStartImpl( DespawnStartEvent e )
        {
            base.despawnStartImpl( e );

			LifePointsFeature.Uninitialize();
			FlameThrower.ClearFlames();

			m_dizzinessInvulnerabilityAction.Stop();
        }

		private void onLifePointsChangeEventHandler( PankapuEventArgs args )
		{
			var e = args.Event as LifePointsChangeEvent;
			if (this.Equals(e.Target) && e.Reason == EFeatureChangeReason.LethalZone)
			{
				var lethalZone = e.Source as LethalZone;
				if (lethalZone.LethalZoneType == LethalZone.ELethalZoneType.SuwataBramble)
				{
					// Example: a bramble hit 1.5 s after the last accepted one is cancelled and
					// the timer keeps running; at 2.1 s the hit goes through and the timer
					// restarts at 0.
					if (m_suwataBrambleInvulnerabilityTimer < 2f )
					{
						e.IsCancelled = true;
					}
					else
					{
						m_suwataBrambleInvulnerabilityTimer = 0f;
					}
				}
			}
		}

		private void onWeaponHitEventHandler( PankapuEventArgs args )
		{
			var e = args.Event as WeaponHitEvent;
			if ( e.Target == this )
			{
				// The handler is registered at two priorities, and the priority carried in args
				// decides which step runs.
				switch ( args.Priority )
				{
					case EventDispatcher.EPriority.Modifier:
						Vector3 hitPosition;
						// The hit position is overridden only when a closest point is found;
						// otherwise the event keeps its own position.
						if ( Helper.ColliderUtils.GetClosestPointOnCollider( MainWeaponHitCollider.CurrentCollider, e.Weapon.Position, out hitPosition ) )
						{
							e.WeaponHitPositionSetted = true;
							e.WeaponHitPosition = hitPosition;
						}
						break;
					case EventDispatcher.EPriority.Condition:
						if ( e.Weapon.WeaponID == EWeaponID.BraveryInyanMine )
						{
							// Each BraveryInyanMine hit takes a new action from the pool and
							// starts it for 2 seconds.
							var invulnerabilityAction = ActionPool<WeaponHitInvulnerabilityAction>.GetAction();
							invulnerabilityAction.WeaponID = EWeaponID.BraveryInyanMine;
							invulnerabilityAction.Duration = 2f;
							invulnerabilityAction.Target   = this;
							invulnerabilityAction.Start();
						}
						break;
				}
			}
		}
		#endregion
	}

	#endregion
}
