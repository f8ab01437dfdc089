/*
 * Enemy actor with life points. When it dies from anything but a bravery explosion, it spawns two
 * Gelath clones and throws them in opposite directions. Each clone gets ten seconds of hit
 * invulnerability tied to the weapon and attack that killed the Gelato. At despawn end, a death
 * caused by the main character increments a game data variable. Running invulnerability actions
 * are kept in a list until they stop, and any left are stopped on destroy.
 */
#region using directives

using System;
using System.Collections.Generic;
using UnityEngine;

#endregion

namespace Pankapu
{
public class Gelato : MovableActor
{
	#region public fields
	
	public int LifePoints = 100;
	
	/// <summary>
	/// Name of an integer game data variable, incremented by one for each death caused by the main
	/// character.
	/// </summary>
	[GameDataVar(GameDataVarList.Var.EType.Int)]
	public string DeathVar;
	
	#endregion

	#region private fields

	/// <summary>
	/// Weapon and attack ID of the killing hit, copied into each clone's invulnerability action.
	/// </summary>
	private AbstractWeapon m_killedByWeapon;
	private int m_killedByAttackId;
	#endregion

	#region private fields
	
	/// <summary>
	/// Actions still running; each entry is removed by its own OnStopped handler.
	/// </summary>
	private List<WeaponHitInvulnerabilityAction> m_invulnerabilities = new List<WeaponHitInvulnerabilityAction>();
	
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
			return EActorID.Gelato;
		} 
	}
	public LifePointsFeature LifePointsFeature 
	{ 
		get; 
		protected set; 
	}
	public bool KilledByExplosion
	{
		get;
		protected set;
	}
	public override bool IsDead 
	{ 
		get 
		{ 
			// The minimum is int.MinValue, so the value can go negative; zero or below counts as
			// dead.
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
		
		m_killedByWeapon = null;
		
		this.LifePointsFeature.Uninitialize();
		this.LifePointsFeature = null;

		// Backward iteration keeps indexes valid if stopping an action removes it through
		// onInvulnerabilityStoppedEventHandler.
		for (int i=m_invulnerabilities.Count - 1 ; i >= 0 ; --i)
		{
			m_invulnerabilities[i].Stop();
		}
	}
	
	protected override void Initialize()
	{
		// Value and maximum both start at LifePoints, and the minimum is int.MinValue.
		LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);
		
		this.KilledByExplosion = false;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		
		EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, 
			EventDispatcher.EPriority.Condition, OnLifePointsChangeEventHandler);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		
		EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, 
			EventDispatcher.EPriority.Condition, OnLifePointsChangeEventHandler);
	}
	
	private void OnLifePointsChangeEventHandler(PankapuEventArgs args)
	{
		LifePointsChangeEvent e = args.Event as LifePointsChangeEvent;
		// Life-point events are dispatched for every actor; this one acts only when it is the
		// target and its value is at or below zero.
		if (this.Equals(e.Target) && this.IsDead)
		{
			// The Unity object test makes a null or destroyed weapon count as not an explosion.
			KilledByExplosion = e.Weapon && e.Weapon.WeaponID == EWeaponID.BraveryExplosion;
			
			m_killedByWeapon = e.Weapon;
			m_killedByAttackId = e.AttackID;
			
			if (!KilledByExplosion)
			{
				// Both clones spawn one unit above the Gelato. The first is thrown with 5 toward
				// its facing side at 90 degrees, converted to radians. The second is thrown with 7
				// toward the opposite side at 65 degrees. For example, facing right gives 5 and
				// -7.
				Gelath clone = ActorManager<GelathManager>.Singleton.Spawn(Position + Vector3.up, LookingToTheRight, true, string.Empty) as Gelath;
				clone.Activator.ActorsActivated = true;
				clone.StartThrow(LookingToTheRight ? 5f : -5f, Mathf.Deg2Rad * 90f, true, 0f);
				startInvulnerability(clone);
				
				
				clone = ActorManager<GelathManager>.Singleton.Spawn(Position + Vector3.up, LookingToTheRight, true, string.Empty) as Gelath;
				clone.Activator.ActorsActivated = true;
				clone.StartThrow(LookingToTheRight ? -7f : 7f, Mathf.Deg2Rad * (90f - 25f), true, 0f);		
				startInvulnerability(clone);
			}
		}
	}
	
	#endregion

	#region protected methods
	
	protected override void despawnEndImpl(DespawnEndEvent e)
	{
		base.despawnEndImpl(e);
		
		// Only a real death counts, and the counter rises only when the main character caused it.
		if (IsDead)
		{
			LifePointsFeature.Uninitialize();
			
			if (IsDeadSource != null && IsDeadSource.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
			{
				GameDataVarIncrementIntAction incrVariableAction = new GameDataVarIncrementIntAction(DeathVar, 1);
				incrVariableAction.Start();
			}
		}
	}
	
	private void startInvulnerability(Gelath gelath)
	{
		// No invulnerability is given when no killing weapon was recorded.
		if(m_killedByWeapon)
		{
			// Actions come from a pool; each lasts 10 and is tracked until its OnStopped fires.
			WeaponHitInvulnerabilityAction action = (WeaponHitInvulnerabilityAction)(ActionPool<WeaponHitInvulnerabilityAction>.GetAction());
			action.Target = gelath;
			action.Weapon = m_killedByWeapon;
			action.AttackId = m_killedByAttackId;
			action.Duration = 10f;
			action.Reason = EInvulnerabilityReason.Other;
			action.OnStopped += onInvulnerabilityStoppedEventHandler;

			m_invulnerabilities.Add(action);
			
			action.Start();
		}
	}
	
	private void onInvulnerabilityStoppedEventHandler(object sender, EventArgs e)
	{
		// Detaches the handler and drops the action from the tracking list.
		WeaponHitInvulnerabilityAction action = sender as WeaponHitInvulnerabilityAction;
		action.OnStopped -= onInvulnerabilityStoppedEventHandler;
		m_invulnerabilities.Remove(action);
	}
	
	#endregion
}
}
