/*
 * Ghost enemy with life points and two combo bows. At initialize, the bows' maximum combos copy
 * the player's Ardour aegis, or default to 3 when there is no player. On a death despawn with
 * GiveAegis set, it lowers that aegis's LockCount once and clears the flag. At despawn end, a
 * death caused by the main character increments a game data variable.
 */
#region using directives

using System;
using UnityEngine;

#endregion

namespace Pankapu
{
public class GhostArdour : MovableActor
{
	#region public fields

	public int LifePoints = 100;

	public ComboWeapon GroundBow;
	public ComboWeapon AirBow;
	
	[GameDataVar(GameDataVarList.Var.EType.Int)]
	public string DeathVar;
	
	#endregion
	
	#region public properties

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
			return EActorID.GhostArdour;
		} 
	}
	public LifePointsFeature LifePointsFeature 
	{ 
		get; 
		protected set; 
	}
	public bool GiveAegis 
	{ 
		get; 
		set; 
	}
	public override bool IsDead 
	{ 
		get 
		{ 
			return LifePointsFeature.Value <= 0; 
		} 
	}

	#endregion
	
	#region protected methods

	protected override void Awake()
	{
		base.Awake();
		
		LifePointsFeature = new LifePointsFeature(this);
	}
	
	protected override void OnDestroy () 
	{ 
		base.OnDestroy();
		
		GroundBow = null;
		AirBow = null;
		
		LifePointsFeature.Uninitialize();
		LifePointsFeature = null;
	}
	
    protected override void Initialize()
    {
		LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);
			
		Player player = Player.Singleton;
		
		// The default of 3 for each bow stays when Player.Singleton is null or destroyed, per the
		// Unity object test below.
		int groundCount = 3;
		int airCount = 3;
		
		if (player)
		{
			Aegis aegis = player.GetAegisByType(EAegisType.Ardour);
			groundCount = aegis.MaxCombo;
			airCount = aegis.MaxAirCombo;
		}
		
		GroundBow.MaxCombo = groundCount;
		AirBow.MaxCombo = airCount;
	}
	
	protected override void despawnStartImpl (DespawnStartEvent e)
	{
		base.despawnStartImpl(e);
		
		if (IsDead && GiveAegis)
		{
			// GiveAegis is cleared right after, so LockCount drops only once per death.
			Player.Singleton.GetAegisByType(EAegisType.Ardour).LockCount--;	
			
			GiveAegis = false;
		}
	}
	
	protected override void despawnEndImpl(DespawnEndEvent e)
	{
		base.despawnEndImpl(e);
		
		if (IsDead)
		{
			LifePointsFeature.Uninitialize();
			
			// The counter rises only for deaths caused by the main character.
			if (IsDeadSource != null && IsDeadSource.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
			{
				GameDataVarIncrementIntAction incrVariableAction = new GameDataVarIncrementIntAction(DeathVar, 1);
				incrVariableAction.Start();
			}
		}
	}
	
	#endregion
}
}
