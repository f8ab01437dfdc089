/*
 * Defines an enemy actor whose life points decide when it is dead. When a despawn ends while it is
 * dead, a kill by the main character increments the integer game-data variable named by DeathVar.
 */
using UnityEngine;

namespace Pankapu
{
    public class Shym : Actor
    {
        [GameDataVar(GameDataVarList.Var.EType.Int)]
        public string DeathVar;
        public ShymWeapon Weapon;
        public GameObject LinkedToGround;

        public int LifePoints = 300;
        
        public override EActorType ActorType
        {
            get { return EActorType.Enemy; }
        }
        public override EActorID ActorID
        {
            get { return EActorID.Shym; }
        }
        
        public LifePointsFeature LifePointsFeature { get; protected set; }
        
        public override bool IsDead
        {
            // Any value at or below zero counts as dead.
            get { return LifePointsFeature.Value <= 0; }
        }

        protected override void Awake()
        {
            base.Awake();
            
            LifePointsFeature = new LifePointsFeature(this);
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            LinkedToGround = null;
            Weapon = null;
            LifePointsFeature.Uninitialize();
            LifePointsFeature = null;
        }

        protected override void Initialize()
        {
            // Life is refilled to LifePoints only once it is depleted, so initializing a
            // still-living Shym keeps its current damage.
            if(LifePointsFeature.Value <= 0)
                LifePointsFeature.Initialize(LifePoints,int.MinValue,LifePoints);
        }

        protected override void despawnEndImpl(DespawnEndEvent e)
        {
            base.despawnEndImpl(e);

            if(IsDead)
            {
                // The life state is released only when the Shym is dead, so a despawn while alive
                // keeps it.
                LifePointsFeature.Uninitialize();
                // Only kills whose recorded source is the main character count; other sources, or
                // no source, leave the counter unchanged.
                if(IsDeadSource != null && IsDeadSource.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
                {
                    GameDataVarIncrementIntAction action = new GameDataVarIncrementIntAction(DeathVar, 1);
                    action.Start();
                }
            }
        }
    }
}
