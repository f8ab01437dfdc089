/*
 * Defines an enemy with a weapon and life points. When it finishes despawning dead and the
 * recorded killer is the main character, it adds one to the game data counter named by DeathVar.
 */
using UnityEngine;

namespace Pankapu
{
	public class PatrolChii : MovableActor
	{
		public AbstractWeapon Weapon;

		[GameDataVar(GameDataVarList.Var.EType.Int)]
		public string DeathVar;

		public int LifePoints = 100;

		public override EActorType ActorType => EActorType.Enemy;
		public override EActorID ActorID => EActorID.PatrolChii;
		public LifePointsFeature LifePointsFeature { get; protected set; }

		public override bool IsDead => LifePointsFeature.Value <= 0;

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

				// The null check keeps Equals from being called on a missing source, so deaths
				// with no source aren't counted.
				if ((IsDeadSource != null) && IsDeadSource.Equals(GameManager.Singleton.MainCharacter))
				{
					GameDataVarIncrementIntAction counterAction = new GameDataVarIncrementIntAction(DeathVar, 1);
                    counterAction.Start();
				}
			}
		}
	}
}
