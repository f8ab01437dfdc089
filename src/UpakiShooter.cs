/*
 * Defines the shooter enemy actor, which has a life-points pool and counts as dead once that value
 * is zero or less. Awake creates the LifePointsFeature before Initialize fills it and before
 * IsDead reads it. When a despawn ends while dead, the feature is uninitialized. If the main
 * character was the death source, the game-data integer named by DeathVar is incremented by one.
 */
using UnityEngine;
using Pankapu;

namespace Pankapu
{
    public class UpakiShooter : MovableActor
    {
        #region Attributes

        #region Protected

        /// <summary>
        /// Name of the game-data integer variable that despawnEndImpl raises by one on a kill by
        /// the main character.
        /// </summary>
        [GameDataVar(GameDataVarList.Var.EType.Int)]
        public string DeathVar;

        #endregion

        #region Public

        public UpakiShooterWeapon Weapon;

        public int LifePoints = 100;

        #endregion

        public UpakiShooter()
        {
        }

        #endregion
        
        #region Properties

        /// Public

        public override EActorType ActorType
        {
            get { return EActorType.Enemy; }
        }

        public override EActorID ActorID
        {
            get { return EActorID.UpakiShooter; }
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
                // Zero counts as dead. For example, 100 points minus 100 damage gives 0, which is
                // dead.
                return LifePointsFeature.Value <= 0;
            }
        }

        #endregion

        protected override void Awake()
        {
            base.Awake();

            // Must exist before Initialize and IsDead, which use it without a null check.
            LifePointsFeature = new LifePointsFeature(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Attributes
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

            // A despawn that ends while still alive skips both the uninitialize and the kill
            // count.
            if (IsDead)
            {
                LifePointsFeature.Uninitialize();

                // Save Player KillScore
                if (IsDeadSource != null && IsDeadSource.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
                {
                    // Runs only when IsDeadSource is non-null and equals the main character.
                    GameDataVarIncrementIntAction incrementIntAction = new GameDataVarIncrementIntAction(DeathVar, 1);
                    incrementIntAction.Start();
                }
            }
        }
    }
}
