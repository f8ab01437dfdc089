/*
 * Defines an enemy actor whose death is judged by a LifePointsFeature that is created in Awake,
 * filled from LifePoints in Initialize, and released in OnDestroy or at the end of a despawn that
 * follows death. It carries the aegis and the throwing weapon that the Shmup animator, controller
 * and weapon code read. When a dead despawn ends and the recorded death source is the main
 * character, it adds one to the int game variable named by DeathVar.
 */
using UnityEngine;
using System;

namespace Pankapu
{
    public class Shmup 
        : MovableActor
    {
        [Header("Shmup")]
        public EAegisType Aegis;
        public ShmupThrowingWeapon Weapon;
        
        [GameDataVar(GameDataVarList.Var.EType.Int)]
        public string DeathVar;
                                
        public int LifePoints = 100;
    
        #region Properties

        public override EActorType ActorType
        {
            get { return EActorType.Enemy; }
        }
        public override EActorID ActorID
        {
            get { return EActorID.Shmup; }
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

            Weapon = null;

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

                // Only kills credited to the main character count toward DeathVar; other sources,
                // or no recorded source, leave it unchanged.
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
