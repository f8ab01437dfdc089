/*
 * Defines the Magmato enemy actor: its type and ID, and life points kept in a LifePointsFeature
 * that is created in Awake, filled from LifePoints in Initialize and released on destroy. It
 * counts as dead at zero or fewer points. When a despawn ends with it dead, the feature is
 * released, and a death caused by the main character adds one to the game data counter named by
 * DeathVar.
 */
namespace Pankapu
{
    public partial class Magmato : MovableActor
    {
        public int LifePoints = 100;

        [GameDataVar(GameDataVarList.Var.EType.Int)]
        public string DeathVar;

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
                return EActorID.Magmato;
            }
        }

        public LifePointsFeature LifePointsFeature { get; protected set; }

        public override bool IsDead
        {
            get
            {
                return LifePointsFeature.Value <= 0;
            }
        }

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
            // Refills life to LifePoints each time the actor is initialized.
            LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);
        }

        protected override void despawnEndImpl(DespawnEndEvent e)
        {
            base.despawnEndImpl(e);
            if (IsDead)
            {
                LifePointsFeature.Uninitialize();
                // Deaths from any other source leave the counter unchanged.
                if (IsDeadSource != null && IsDeadSource.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
                {
                    new GameDataVarIncrementIntAction(DeathVar, 1).Start();
                }
            }
        }
    }
}
