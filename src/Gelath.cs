/*
 * Gelath enemy actor with life points and an optional falling mode. If KillWhenGrounded is set
 * when Initialize runs, the body and weapon hit colliders are turned off. The Gelath then kills
 * itself on its first ground change, or on a forward or upward collision while in game, by setting
 * its life points to zero with reason Crushed. When a death despawn completes, a kill is credited
 * to a game data variable if the main character caused it. Every despawn end clears
 * KillWhenGrounded.
 */
using UnityEngine;

namespace Pankapu
{
    public class Gelath : MovableActor
    {
        [GameDataVar(GameDataVarList.Var.EType.Int)]
        public string DeathVar;
        public int LifePoints = 100;

        public override EActorType ActorType { get { return EActorType.Enemy; } }
        public override EActorID ActorID { get { return EActorID.Gelath; } }
        public LifePointsFeature LifePointsFeature { get; protected set; }
        /// <summary>
        /// Must be set before Initialize runs to change the colliders and register the ground
        /// handler; Run reads it every frame.
        /// </summary>
        public bool KillWhenGrounded { get; set; }
        public override bool IsDead { get { return LifePointsFeature.Value <= 0; } }

        protected override void Awake()
        {
            base.Awake();
            LifePointsFeature = new LifePointsFeature(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            LifePointsFeature.Uninitialize();
        }

        public override void Run()
        {
            base.Run();
            if (KillWhenGrounded && IsInGame)
            {
                GravityActorMovementBehaviour gravityMovement = Behaviour as GravityActorMovementBehaviour;
                // In the falling mode, hitting a wall ahead or a ceiling also kills the Gelath,
                // not only landing.
                if (gravityMovement.CollisionForward || gravityMovement.CollisionAbove)
                {
                    killByGround();
                }
            }
        }

        protected override void Initialize()
        {
            LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);
            if (KillWhenGrounded)
            {
                BodyHitCollidersActive = false;
                WeaponHitCollidersActive = false;
                // This handler is registered only in the falling mode, and it is removed in
                // killByGround rather than in OnDisable.
                EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, onGroundChangeEventHandler);
            }
            else
            {
                BodyHitCollidersActive = true;
                WeaponHitCollidersActive = true;
            }
        }

        protected override void despawnEndImpl(DespawnEndEvent e)
        {
            base.despawnEndImpl(e);
            // Cleared at every despawn end, so a reused instance starts in the normal mode unless
            // the flag is set again.
            KillWhenGrounded = false;
            if (IsDead)
            {
                LifePointsFeature.Uninitialize();
                if (IsDeadSource != null && IsDeadSource.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
                {
                    GameDataVarIncrementIntAction action = new GameDataVarIncrementIntAction(DeathVar, 1);
                    action.Start();
                }
            }
        }

        void onGroundChangeEventHandler(PankapuEventArgs args)
        {
            GroundChangeEvent actorEvent = args.Event as GroundChangeEvent;
            if(actorEvent.Target.Equals(this))
            {
                killByGround();
            }
        }

        void killByGround()
        {
            // Unregistering first means the ground event kills the Gelath only once.
            EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, onGroundChangeEventHandler);
            // A pooled FeatureChangeAction with Set and a BaseModifier of 0 sets the life points
            // to zero, which makes IsDead true.
            FeatureChangeAction action = ActionPool<FeatureChangeAction>.GetAction();
            action.Source = this;
            action.Target = this;
            action.FeatureType = EFeatureType.LifePoints;
            action.BaseModifier = 0;
            action.Operation = EOperationType.Set;
            action.Reason = EFeatureChangeReason.Crushed;
            action.Start();
        }
    }
}
