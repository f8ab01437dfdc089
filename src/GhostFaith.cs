/*
 * Defines an enemy actor with life points and ground and air weapons whose combo lengths follow
 * the player's Faith aegis. Initialize resets life and combos only when the actor counts as dead,
 * despawn start hands back an aegis lock once, and despawn end records a kill by the main
 * character in a game data counter.
 */
using UnityEngine;

namespace Pankapu
{
    	public class GhostFaith : MovableActor
    	{
		// *** CONSTANTS
		// *** INSPECTOR
		[GameDataVar(GameDataVarList.Var.EType.Int)]
		public string DeathVar;
		public FaithBaseWeapon GroundWeapon;
		public FaithBaseWeapon AirWeapon;
		public int LifePoints = 100;
		// *** MEMBERS
		// *** PROPERTIES
		public override EActorType ActorType { get{ return EActorType.Enemy; }}
		public override EActorID ActorID { get{ return EActorID.GhostFaith;}}
		public LifePointsFeature LifePointsFeature {get; protected set; }
		public bool GiveAegis {get; set; }
		/// <summary>
		/// Zero or negative life counts as dead.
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
			GroundWeapon = null;
			AirWeapon = null;
			LifePointsFeature.Uninitialize();
			LifePointsFeature = null;
		}
		// *** PUBLIC
		// *** PROTECTED
		protected override void Initialize()
		{
			if(IsDead) //else there is an another faith
			{
				LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);
				Player player = Player.Singleton;
				// Without a player both weapons keep a three-hit combo.
				int maxCombo = 3;
				int maxComboInAir = 3;
				if(player)
				{
					Aegis aegis = player.GetAegisByType(EAegisType.Faith);
					maxCombo = aegis.MaxCombo;
					maxComboInAir = aegis.MaxAirCombo;
				}
				GroundWeapon.MaxCombo = maxCombo;
				AirWeapon.MaxCombo = maxComboInAir;
			}
		}

		protected override void despawnStartImpl(DespawnStartEvent e)
		{
			base.despawnStartImpl(e);
			if(IsDead)
			{
				if(GiveAegis)
				{
					Player.Singleton.GetAegisByType(EAegisType.Faith).LockCount--;
					// Clearing the flag keeps later despawns from decrementing LockCount again.
					GiveAegis = false;
				}
			}
		}

		protected override void despawnEndImpl(DespawnEndEvent e)
		{
			base.despawnEndImpl(e);
			if(IsDead)
			{
				LifePointsFeature.Uninitialize();
				// Only a death caused by the main character adds 1 to the variable named by
				// DeathVar.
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
