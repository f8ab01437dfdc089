/*
 * Enemy actor whose life is held in a LifePointsFeature and whose combat uses two combo swords,
 * one for the ground and one for the air. At Initialize, the sword combo lengths are copied from
 * the player's Bravery aegis. On death, despawn start can lower that aegis's lock count once.
 * Despawn end raises a game data counter when the main character made the kill.
 */
using UnityEngine;

namespace Pankapu
{
    public class GhostBravery : MovableActor
    {
        [GameDataVar(GameDataVarList.Var.EType.Int)]
        public string DeathVar;
        public ComboWeapon GroundSword;
        public ComboWeapon AirSword;

        public int LifePoints = 100;

        public override EActorType ActorType
        {
            get { return EActorType.Enemy; }
        }
        public override EActorID ActorID
        {
            get { return EActorID.GhostBravery; }
        }

        public LifePointsFeature LifePointsFeature { get; protected set; }

        public bool GiveAegis { get; set; }

        public override bool IsDead
        {
            // Any value of 0 or below counts as dead, not only exactly 0.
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

            GroundSword = null;
            AirSword = null;
            LifePointsFeature.Uninitialize();
            LifePointsFeature = null;
        }

        protected override void Initialize()
        {
            LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);

            Player player = Player.Singleton;

            // Each sword defaults to 3 hits when no Player exists; otherwise both counts follow
            // the Bravery aegis.
            int comboNb = 3;
            int airComboNb = 3;

            if (player)
            {
                Aegis aegis = player.GetAegisByType(EAegisType.Bravery);

                comboNb = aegis.MaxCombo;
                airComboNb = aegis.MaxAirCombo;
            }

            GroundSword.MaxCombo = comboNb;
            AirSword.MaxCombo = airComboNb;
        }

        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            base.despawnStartImpl(e);

            if (IsDead && GiveAegis)
            {
                // GiveAegis is cleared right after this, so a second despawn start cannot lower
                // LockCount twice.
                Player.Singleton.GetAegisByType(EAegisType.Bravery).LockCount--;
                GiveAegis = false;
            }
        }

        protected override void despawnEndImpl(DespawnEndEvent e)
        {
            base.despawnEndImpl(e);

            if (IsDead)
            {
                LifePointsFeature.Uninitialize();

                // IsDeadSource may be null, and the counter is raised only when it equals the main
                // character.
                if (IsDeadSource != null && IsDeadSource.Equals(GameManager.Singleton.MainCharacter))
                {
                    GameDataVarIncrementIntAction increamentAction = new GameDataVarIncrementIntAction(DeathVar, 1);
                    increamentAction.Start();
                }
            }
        }
    }
}
