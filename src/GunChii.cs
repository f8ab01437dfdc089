/*
 * An enemy with a throwing weapon and a life-point pool, dead once life is zero or lower. Each
 * Initialize resets the life points from LifePoints. When a despawn ends in a death caused by the
 * main character, the integer game variable named by DeathVar is incremented by one.
 */
using UnityEngine;

namespace Pankapu
{
	public class GunChii : MovableActor 
	{
		public ThrowingWeapon Weapon;
		public int LifePoints = 100;
		[GameDataVar(GameDataVarList.Var.EType.Int)]
		public string DeathVar;
		
		public LifePointsFeature LifePointsFeature { get; protected set; }
		public override bool IsDead { get { return LifePointsFeature.Value <= 0; } }

		public override EActorType ActorType { get { return EActorType.Enemy; } }
		public override EActorID ActorID { get { return EActorID.GunChii; } }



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
				
				// Kills by any other source do not count toward DeathVar.
				if (IsDeadSource != null && IsDeadSource.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
				{
					GameDataVarIncrementIntAction gameDataVarIncrementIntAction = new GameDataVarIncrementIntAction(DeathVar, 1);
					gameDataVarIncrementIntAction.Start();
				}
			}
		}
	}
}
