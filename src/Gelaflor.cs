/*
 * Gelaflor enemy actor that owns a life points feature and switches its lethal zone on when its
 * own spawn ends and off when despawn starts. When a death despawn completes, it increments a game
 * data counter if the main character was the killer. LifePointsFeature is created in Awake and
 * given its values in Initialize, so IsDead cannot be read before Awake.
 */
using UnityEngine;

namespace Pankapu
{
    public class Gelaflor : MovableActor
    {
        public LethalZone LethalZone;
        /// <summary>
        /// Names an integer game data variable that goes up by one for each kill credited to the
        /// main character.
        /// </summary>
        [GameDataVar(GameDataVarList.Var.EType.Int)]
        public string DeathVar;
        public int LifePoints = 300;

        public GelaflorThrowingWeapon Weapon;

        public override EActorType ActorType { get { return EActorType.Enemy; } }
        public override EActorID ActorID { get { return EActorID.Gelaflor; } }
        public LifePointsFeature LifePointsFeature { get; protected set; }
        /// <summary>
        /// Dead as soon as the life points value is zero or negative.
        /// </summary>
        public override bool IsDead { get { return LifePointsFeature.Value <= 0; } }

        protected override void Awake()
        {
            base.Awake();
            LifePointsFeature = new LifePointsFeature(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            LethalZone = null;
            Weapon = null;
            LifePointsFeature.Uninitialize();
            LifePointsFeature = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EventDispatcher.Singleton.addEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Condition, onSpawnEndEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Condition, onSpawnEndEventHandler);
        }

        private void onSpawnEndEventHandler(PankapuEventArgs args)
        {
            SpawnEndEvent e = args.Event as SpawnEndEvent;
            // SpawnEnd is broadcast for all actors, so only this instance's own spawn end enables
            // the lethal zone.
            if (e.Target == this)
            {
                LethalZone.enabled = true;
            }
        }

        protected override void Initialize()
        {
            // LifePoints (300 by default) is passed as the first and third argument, and
            // int.MinValue as the second.
            LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);
        }

        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            base.despawnStartImpl(e);
            // The zone is turned off as soon as despawn starts and is turned on again only by a
            // later SpawnEnd for this actor.
            LethalZone.enabled = false;
        }

        protected override void despawnEndImpl(DespawnEndEvent e)
        {
            base.despawnEndImpl(e);
            // Only a dead actor uninitializes its life points here; other despawns leave the
            // feature as it is.
            if (IsDead)
            {
                LifePointsFeature.Uninitialize();
                // The kill counts only when IsDeadSource is set and equals the main character.
                if (IsDeadSource != null && IsDeadSource.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
                {
                    GameDataVarIncrementIntAction action = new GameDataVarIncrementIntAction(DeathVar, 1);
                    action.Start();
                }
            }
        }
    }
}
