/*
 * Defines an enemy whose life is tracked by a LifePointsFeature that is created in Awake, filled
 * from LifePoints in Initialize, and released on destroy or at the end of a despawn after death.
 * When a dead despawn ends and the recorded death source is the main character, one is added to
 * the int game variable named by DeathVar.
 */
using UnityEngine;
using System;

namespace Pankapu
{
    public class UpakiPatroller
        : MovableActor
    {
        #region Editor Members

        [GameDataVar(GameDataVarList.Var.EType.Int)]
        public string DeathVar;
                                
        public int LifePoints = 100;

        #endregion

        #region Properties

        public override EActorType ActorType
        {
            get { return EActorType.Enemy; }
        }
        public override EActorID ActorID
        {
            get { return EActorID.UpakiPatroller; }
        }
        public LifePointsFeature LifePointsFeature
        {
            get;
            protected set;
        }
        public override bool IsDead
        {
            // Zero or fewer life points counts as dead.
            get { return LifePointsFeature.Value <= 0; }
        }
        #endregion

        #region Methods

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
    
        protected override void Initialize()
        {
            LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);
        }

        protected override void despawnEndImpl(DespawnEndEvent e)
        {
            base.despawnEndImpl(e);

            if (IsDead)
            {
                LifePointsFeature.Uninitialize();

                // Deaths from any other source, or with no recorded source, leave DeathVar
                // unchanged.
                if (IsDeadSource != null && (IsDeadSource).Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
                { 
                    GameDataVarIncrementIntAction decrementAction = new GameDataVarIncrementIntAction(DeathVar, 1);
                    decrementAction.Start();
                }
            }
        }
        #endregion
    }
}
