/*
 * Defines an enemy actor whose life is held in a LifePointsFeature. The feature is created in
 * Awake, filled from the LifePoints inspector value in Initialize, and released when a despawn
 * ends and again in OnDestroy. If a despawn ends with the actor dead and the main character as the
 * killing source, the integer game-data variable named by DeathVar goes up by one.
 */
using UnityEngine;

namespace Pankapu
{
    public class Zoldate : MovableActor
    {
        #region Actor attributes

        public override EActorType ActorType { get { return EActorType.Enemy; } }
        public override EActorID ActorID { get { return EActorID.Zoldate; } }
        public LifePointsFeature LifePointsFeature { get; protected set; }
        /// <summary>
        /// Dead once the value reaches zero or below, so an overkill down to -20 still counts.
        /// </summary>
        public override bool IsDead { get { return LifePointsFeature.Value <= 0; } }

        #endregion

        #region Inspector variables

        public int LifePoints = 100;
        [GameDataVar(GameDataVarList.Var.EType.Int)]
        public string DeathVar;
        public HittingWeapon Weapon;

        #endregion

        #region Protected methods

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

            Weapon = null;
        }

        protected override void Initialize()
        {
            LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);
        }

        protected override void despawnEndImpl(DespawnEndEvent e)
        {
            base.despawnEndImpl(e);

            if(IsDead)
            {
                LifePointsFeature.Uninitialize();

                // A kill by any other source, or with no recorded source, leaves the counter
                // unchanged.
                if(IsDeadSource != null && IsDeadSource.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
                {
                    GameDataVarIncrementIntAction action = new GameDataVarIncrementIntAction(DeathVar, 1);
                    action.Start();
                }
            }
        }

        #endregion
    }
}
