/*
 * Defines an enemy actor with life points, a hitting weapon and an optional death flame.
 * Initialize always resets life to LifePoints, despawn start on death turns the flame on if one is
 * assigned, and despawn end counts a kill by the main character in the game data variable named by
 * DeathVar.
 */
using UnityEngine;

namespace Pankapu
{
	public class ItopianBall : MovableActor
	{
		// *** CONSTANTS
		// *** INSPECTOR
		/// <summary>
		/// The hitting weapon.
		/// </summary>
		public HittingWeapon Weapon;
		/// <summary>
		/// The death flame.
		/// </summary>
		public GameObjectGeneratorV2 DeathFlame;

		[GameDataVar(GameDataVarList.Var.EType.Int)]
		public string DeathVar;
		public int LifePoints = 100;
		// *** MEMBERS
		// *** PROPERTIES
		public override EActorType ActorType { get{ return EActorType.Enemy; }}
		public override EActorID ActorID { get{ return EActorID.ItopianBall;}}
		public LifePointsFeature LifePointsFeature {get; protected set; }
		/// <summary>
		/// Life at or below zero counts as dead, so despawns before that skip both death steps.
		/// </summary>
		public override bool IsDead { get{ return LifePointsFeature.Value <= 0;}}
		// *** CONSTRUCTORS
		// *** MONOBEHAVIOUR CALLBACKS
		protected override void Awake()
		{
			base.Awake();
			LifePointsFeature = new LifePointsFeature(this);
		}
		protected override void OnDestroy()
		{
			base.OnDestroy();
			Weapon = null;
			DeathFlame = null;
			LifePointsFeature.Uninitialize();
			LifePointsFeature = null;
		}
		// *** PUBLIC
		// *** PROTECTED
		protected override void Initialize()
		{
			LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);
		}

		protected override void despawnStartImpl(DespawnStartEvent e)
		{
			base.despawnStartImpl(e);
			if(IsDead)
			{
				// The flame is optional; without one the death despawn proceeds with no effect.
				if(DeathFlame)
				{
					DeathFlame.gameObject.SetActive(true);
				}
			}
		}
		protected override void despawnEndImpl(DespawnEndEvent e)
		{
			base.despawnEndImpl(e);
			if(IsDead)
			{
				LifePointsFeature.Uninitialize();
				if(IsDeadSource != null && IsDeadSource.Equals(GameManager.Singleton.MainCharacter))
				{
					GameDataVarIncrementIntAction incrementDeathAction = new GameDataVarIncrementIntAction(DeathVar, 1);
					incrementDeathAction.Start();
				}
			}
		}

		// *** PRIVATE
	}
}
