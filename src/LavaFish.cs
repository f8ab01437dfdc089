/*
 * An enemy fish that leaps out of lava. Its life is held in a LifePointsFeature that Initialize
 * refills only when it is empty, and while enabled the fish cancels any damage from lava lethal
 * zones. When its JumpActorBehaviour reaches the end of its path, the fish starts a despawn with
 * LAVA_DESPAWN_ID, which the animator and sound manager treat as diving back in. When a despawn
 * ends with the fish dead and the main character as the cause, DeathVar goes up by one.
 */
using UnityEngine;
using Boomlagoon.JSON;

namespace Pankapu
{
    public class LavaFish : MovableActor
    {
        #region CONSTANTS
        /// <summary>
        /// Despawn ID also checked by LavaFishAnimator and LavaFishSoundManager to tell a dive back
        /// into the lava from a death.
        /// </summary>
        public const string LAVA_DESPAWN_ID = "Lava";
        #endregion

        #region PUBLIC_FIELDS
        [Header("LavaFish")]
        public int StartLifePoints = 100;

        public float LavaOffset = 0.25f;

        /// <summary>
        /// The animator compares attack weapons against this one to choose between the attack
        /// animation and the projectile-throw effect.
        /// </summary>
        public AbstractWeapon Weapon;

		[GameDataVarAttribute(GameDataVarList.Var.EType.Int)]
        public string DeathVar;
        #endregion

        #region PRIVATE_FIELDS
        private JumpActorBehaviour m_behaviour;
        #endregion

        #region PROPERTIES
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
                return EActorID.LavaFish;
            }
        }

        public override bool IsDead
        {
            get
            {
                return LifePointsFeature.Value <= 0;
            }
        }

        public LifePointsFeature LifePointsFeature
        {
            get;
            protected set;
        }
        #endregion

        #region CONSTRUCTORS
        #endregion

        #region UNITY_CALLBACKS
        protected override void Awake()
        {
            base.Awake();

            LifePointsFeature = new LifePointsFeature(this);
            
            // If Behaviour is not a JumpActorBehaviour, the cast yields null and the subscription
            // on the next line throws.
            m_behaviour = Behaviour as JumpActorBehaviour;
            m_behaviour.EndReached += onBehaviourEndReachedEventHandler;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Weapon = null;

            if (m_behaviour)
                m_behaviour.EndReached -= onBehaviourEndReachedEventHandler;
            
            m_behaviour = null;

            LifePointsFeature.Uninitialize();
            LifePointsFeature = null;
        }
        #endregion

        #region EVENT_HANDLERS
        private void onLifePointsChangeEventHandler(PankapuEventArgs args)
        {
            var lifePointsChangeEvent = args.Event as LifePointsChangeEvent;

            if (lifePointsChangeEvent.Target.Equals(this))
            {
                // Only lava lethal zones are ignored. Damage from other lethal zones, or for any
                // other reason, goes through.
                if(lifePointsChangeEvent.Reason == EFeatureChangeReason.LethalZone)
                {
                    var lethalZone = lifePointsChangeEvent.Source as LethalZone;

                    if(lethalZone && lethalZone.LethalZoneType == LethalZone.ELethalZoneType.Lava)
                        lifePointsChangeEvent.IsCancelled = true;
                }
            }
        }

        /// <summary>
        /// The end of the jump path means the fish is back in the lava.
        /// </summary>
        private void onBehaviourEndReachedEventHandler(object sender, System.EventArgs e)
        {
            StartDespawn(LAVA_DESPAWN_ID);
        }
        #endregion

        #region PRIVATE_METHODS
        protected override void Initialize()
        {
            // Life left over is kept across respawns. For example, a fish that lost 30 of 100 and
            // then dived comes back with 70. It is refilled to StartLifePoints only when at or
            // below zero.
            if (LifePointsFeature.Value <= 0)
                LifePointsFeature.Initialize(StartLifePoints, int.MinValue, StartLifePoints);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Validator, new PankapuEventHandler(onLifePointsChangeEventHandler));
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Validator, new PankapuEventHandler(onLifePointsChangeEventHandler));
        }
        #endregion

        #region PUBLIC_METHODS
		protected override void despawnEndImpl (DespawnEndEvent e)
		{
			base.despawnEndImpl (e);

			// Non-lethal despawns such as a lava dive leave the life points in place for the next
			// spawn.
			if (IsDead)
			{
				LifePointsFeature.Uninitialize ();

				if (IsDeadSource != null && IsDeadSource.Equals (InSceneSingleton<GameManager>.Singleton.MainCharacter))
				{
					var gameDataIncrementAction = new GameDataVarIncrementIntAction (DeathVar, 1);
					gameDataIncrementAction.Start ();
				}
			}
		}
        #endregion
    }
}
