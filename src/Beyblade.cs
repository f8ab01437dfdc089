/*
 * An enemy actor that cannot be hurt unless it is freezing. While it is enabled, it cancels every
 * life-point change aimed at itself and blocks weapon hits on itself, except hits from one weapon
 * kind, whenever IsFreezing is false. Its life is held in a LifePointsFeature: Awake creates it,
 * Initialize fills it, IsDead reads it and OnDestroy releases it. When a despawn ends with the
 * actor dead and the main character recorded as the cause, the game data integer named by DeathVar
 * goes up by one.
 */
using Boomlagoon.JSON;
using UnityEngine;

namespace Pankapu
{
    public class Beyblade : MovableActor
    {
		/// <summary>
		/// Name of a game data integer, raised by one for each death caused by the main character
		/// (see despawnEndImpl).
		/// </summary>
		[GameDataVarAttribute(GameDataVarList.Var.EType.Int)]
        public string DeathVar;

        public int LifePoints = 100;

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
                return EActorID.Beyblade;
            }
        }

        public LifePointsFeature LifePointsFeature
        {
            get;
            protected set;
        }
        
        public override bool IsDead
        {
            get
            {
                // The minimum given in Initialize is int.MinValue, so life can drop below zero;
                // this is why the test is <= 0 and not == 0.
                return LifePointsFeature.Value <= 0;
            }
        }

        /* UNITY INTERFACE */
        protected override void Awake()
        {
            base.Awake();
            LifePointsFeature = new LifePointsFeature(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            LifePointsFeature.Uninitialize();
            LifePointsFeature = null;
        }

        /* UNITY CALLBACKS */
        protected override void OnEnable()
        {
            base.OnEnable();

            // OnDisable removes these with new delegate instances. That works because delegates
            // compare equal when they share the same target and method.
            EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Validator, new PankapuEventHandler(onLifePointsChangeEventHandler));
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, new PankapuEventHandler(onWeaponHitEventHandler));
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Validator, new PankapuEventHandler(onLifePointsChangeEventHandler));
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, new PankapuEventHandler(onWeaponHitEventHandler));
        }

        /* EVENT HANDLERS */
        private void onLifePointsChangeEventHandler(PankapuEventArgs args)
        {
            var lifePointsChangeEvent = args.Event as LifePointsChangeEvent;

            // Freezing is the only state in which this actor's life can change; at any other time
            // the change is cancelled outright.
            if (lifePointsChangeEvent.Target.Equals(this) && !IsFreezing)
                lifePointsChangeEvent.IsCancelled = true;
        }

        private void onWeaponHitEventHandler(PankapuEventArgs args)
        {
            var weaponHitEvent = args.Event as WeaponHitEvent;

            // Hits from FaithSpecialGroundWeaponProjectile get through even when the actor is not
            // freezing; all other hits on this actor are blocked unless it is freezing.
            if (weaponHitEvent.Target == this && weaponHitEvent.Weapon.WeaponID != EWeaponID.FaithSpecialGroundWeaponProjectile
                && !IsFreezing)
                weaponHitEvent.IsBlocked = true;
        }

        /* PRIVATE METHODS */
        protected override void Initialize()
        {
            // Starts full, with the value and the maximum both equal to LifePoints and no lower
            // bound.
            LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);
        }

		protected override void despawnEndImpl (DespawnEndEvent e)
		{
			base.despawnEndImpl (e);

			// A despawn for any reason other than death leaves the feature and the counter
			// untouched.
			if (IsDead)
			{
				LifePointsFeature.Uninitialize ();

				// Deaths with no recorded source, or caused by anything other than the main
				// character, are not counted.
				if (IsDeadSource != null && IsDeadSource.Equals (InSceneSingleton<GameManager>.Singleton.MainCharacter))
				{
					var gameDataIncrementAction = new GameDataVarIncrementIntAction (DeathVar, 1);
					gameDataIncrementAction.Start ();
				}
			}
		}
    }
}
