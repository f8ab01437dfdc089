/*
 * Defines an enemy actor whose life points decide when it is dead. When a despawn ends while it is
 * dead, it increments the integer game-data variable named by DeathVar, but only for kills by the
 * main character.
 */
using UnityEngine;

namespace Pankapu
{
    public class Slap : Actor
    {
        [GameDataVar(GameDataVarList.Var.EType.Int)]
        public string DeathVar;
        public SlapWeapon Weapon;
        public GameObject LinkedToGround;

        public int StartLifePoints = 100;
        public float StunDuration = 5f;
        
        public override EActorType ActorType
        {
            get { return EActorType.Enemy; }
        }
        public override EActorID ActorID
        {
            get { return EActorID.Slap; }
        }

        public LifePointsFeature LifePointsFeature { get; protected set; }
        public int LifePoints
        {
            // Exposes the feature's current value, which reads zero or below once the Slap is
            // dead.
            get { return LifePointsFeature.Value; }
        }
        
        public override bool IsDead
        {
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

            Weapon = null;
            LinkedToGround = null;
            
            LifePointsFeature.Uninitialize();
            LifePointsFeature = null;
        }

        protected override void Initialize()
        {
			// Unlike Shym, life is refilled to StartLifePoints on every initialization, whatever
			// value remains.
			LifePointsFeature.Initialize(StartLifePoints,int.MinValue,StartLifePoints);
        }

        protected override void despawnEndImpl(DespawnEndEvent e)
        {
            base.despawnEndImpl(e);
            
            if(IsDead)
            {
                // The life state is released only when a despawn ends while dead; a despawn while
                // alive keeps it.
                LifePointsFeature.Uninitialize();
                // A missing kill source, or one other than the main character, leaves the counter
                // unchanged.
                if(IsDeadSource != null && IsDeadSource.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
                {
                    GameDataVarIncrementIntAction action = new GameDataVarIncrementIntAction(DeathVar, 1);
                    action.Start();
                }
            }
        }
    }
}
