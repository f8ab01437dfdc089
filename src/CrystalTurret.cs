/*
 * Sets up an enemy turret that acts as a blocking, lethal obstacle with its own life points, and
 * that only weapons flagged BraveryCrystalDestructor can damage. OnEnable and OnDisable register
 * and remove three dispatcher handlers. At spawn end the turret enables its blocking collider and
 * lethal zone; for an "Invoked" spawn it first pushes one overlapping player out to the side. At
 * despawn start it disables both and uninitializes life points so they can be set up again. Awake
 * must create the life-points feature before Initialize, IsDead or OnDestroy use it.
 */
using UnityEngine;
using System;
using Pankapu;
using Pankapu.Helper;
using Spine.Unity;

namespace Pankapu
{
public class CrystalTurret : Actor
{
  // PUBLIC //
	public LifePointsFeature LifePointsFeature { get; protected set; }
	public int LifePoints = 300;

  public CrystalTurretWeapon Weapon;

  public LethalZone LethalZone;
  public Collider2D BlockingActorCollider = null;
  public GameObject LinkedToGround;
  public LayerMask PositionLayer;

  [GameDataVarAttribute(GameDataVarList.Var.EType.Int)]
  public string DeathVar;

	///////////////
	// MONOBEHAVIOUR //
	///////////////
  protected override void Awake()
  {
    base.Awake();
    LifePointsFeature = new LifePointsFeature(this);
  }
  
  protected override void OnDestroy()
  {
    base.OnDestroy();
    
    Weapon = null;
    LethalZone = null;
    BlockingActorCollider = null;
    LinkedToGround = null;
    
    LifePointsFeature.Uninitialize();
    LifePointsFeature = null;
  }
	/////////////////////////////////////////////////////////////////////////////

	///////////
	// ACTOR //
	///////////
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
      return EActorID.CrystalTurret;
    }
  }

  protected override void Initialize()
  {
    // LifePoints is passed as the first and third arguments with int.MinValue between them. IsDead
    // tests Value <= 0, so any value at or below zero counts as dead.
    LifePointsFeature.Initialize(LifePoints, int.MinValue, LifePoints);
  }

  public override bool IsDead
  {
    get
    {
      return LifePointsFeature.Value <= 0;
    }
  }
	/////////////////////////////////////////////////////////////////////////////
	
	// EVENTS //
	protected override void OnEnable()
	{
		base.OnEnable ();
		EventDispatcher.Singleton.addEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Condition, onSpawnEndEventHandler);
    EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, OnDespawnStartEventHandler);
    EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, OnWeaponHitEventHandler);
	}
	
	protected override void OnDisable()
	{
		base.OnDisable ();
    EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Condition, onSpawnEndEventHandler);
    EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, OnDespawnStartEventHandler);
    EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, OnWeaponHitEventHandler);
	}
	
	private void onSpawnEndEventHandler(PankapuEventArgs args)
	{
		SpawnEndEvent e = args.Event as SpawnEndEvent;
		if (e.Target == this)
		{
      if (e.SpawnID == "Invoked")
      {
        // Move player if there is one inside the blocking collider
        BlockingActorCollider.enabled = true;
        var bounds = BlockingActorCollider.bounds;
        BlockingActorCollider.enabled = false;
        // Only colliders on PositionLayer inside the blocking rectangle are tested. The first one
        // that resolves to a Player is pushed and the loop breaks, so at most one player moves.
        Collider2D[] hits = Physics2D.OverlapAreaAll(bounds.min, bounds.max, PositionLayer);
        foreach (var hit in hits)
        {
          Player player;
          if (ColliderUtils.TryGetPositionCollider<Player>(hit, out player))
          {
            GravityActorMovementBehaviour gravityActorMovementBehaviour = player.Behaviour as GravityActorMovementBehaviour;
            // The player is pushed toward the side it is already on, by the collider's full width.
            // Example: bounds 2 wide centred at x=10 and a player centred at x=10.5 move the
            // player 2 units right. An exact tie at the centre goes left.
            if (hit.bounds.center.x > bounds.center.x)
            {
              gravityActorMovementBehaviour.GravityBehaviour.Move(Vector2.right * bounds.size.x);
            }
            else
            {
              gravityActorMovementBehaviour.GravityBehaviour.Move(Vector2.left * bounds.size.x);
            }

            break;
          }
        }
      }

      // Enable Block Zone
			BlockingActorCollider.enabled = true;
      
      // Enable Lethal Zone
      LethalZone.enabled = true;
		}
  }

  private void OnDespawnStartEventHandler(PankapuEventArgs args)
  {
    DespawnStartEvent e = args.Event as DespawnStartEvent;
    if (e.Target == this)
    {
      LethalZone.enabled = false;
      BlockingActorCollider.enabled = false;

      // Reinitialize LifePointsFeature in case of respawn
      LifePointsFeature.Uninitialize();
    }
  }
  
  private void OnWeaponHitEventHandler(PankapuEventArgs args)
  {
    WeaponHitEvent e = args.Event as WeaponHitEvent;
    // Hits from every other weapon are marked blocked here. Listeners that read IsBlocked, such as
    // the hit sound in EnemySoundManager, then treat the hit as blocked.
    if (e.Target == this && !e.Weapon.BraveryCrystalDestructor)
    {
      e.IsBlocked = true;
    }
  }

  protected override void despawnEndImpl(DespawnEndEvent e)
  {
    base.despawnEndImpl(e);

    // GameDataVar
    if (IsDead && IsDeadSource.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
    {
      // Adds 1 to the int game-data variable named by DeathVar.
      GameDataVarIncrementIntAction gamedataVarIncrement = new GameDataVarIncrementIntAction(DeathVar, 1);
      gamedataVarIncrement.Start();
    }
  }
}
}
