/*
 * Plays FMOD sounds for one enemy actor in response to dispatcher events filtered to that actor.
 * It plays a sound for an "Invoked" spawn, for a weapon hit that was not blocked, and for a death
 * despawn that is not instant. The generic form lets subclasses type the Actor field and override
 * the handlers or playDeath to add sounds. All three handlers use Display priority and are added
 * in OnEnable and removed in OnDisable.
 */
using UnityEngine;
using Pankapu;

namespace Pankapu
{
/// <summary>
/// Non-generic variant with Actor typed as the base class, since Unity cannot attach an open
/// generic MonoBehaviour.
/// </summary>
public class EnemySoundManager : EnemySoundManager<Actor>
{
}

public class EnemySoundManager<T> : MonoBehaviour where T:Actor
{
	// PUBLIC //
	public T Actor;

  public FMODUnity.StudioEventEmitter InvokedEmitter;
	public FMODUnity.StudioEventEmitter HitEmitter;
	public FMODUnity.StudioEventEmitter DeathEmitter;

	// PROTECTED //

  protected virtual void OnDestroy()
  {
    Actor = null;
    InvokedEmitter = null;
    HitEmitter = null;
    DeathEmitter = null;
  }
  
  protected virtual void OnEnable ()
	{
		EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Display, onSpawnStartEventHandler);
		EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Display, onDespawnStartEventHandler);
		EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, onWeapontHitEventHandler);
	}

	protected virtual void OnDisable ()
	{
		EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Display, onSpawnStartEventHandler);
		EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Display, onDespawnStartEventHandler);
		EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, onWeapontHitEventHandler);
	}
  
	protected virtual void onSpawnStartEventHandler(PankapuEventArgs args)
	{
		SpawnStartEvent e = args.Event as SpawnStartEvent;
		if (e.Target == Actor && e.SpawnID == "Invoked")
		{
			InvokedEmitter.Play();
		}
	}

	protected virtual void onDespawnStartEventHandler(PankapuEventArgs args)
	{
		DespawnStartEvent e = args.Event as DespawnStartEvent;
		// A death sound plays when the actor is already dead or the despawn ID is "Death". An
		// instant despawn skips it in either case.
		if (e.Target == Actor && (e.Target.IsDead || e.DespawnID == "Death"))
		{
			if (!e.InstantDespawn)
			{
				playDeath();
			}
		}
	}

  protected virtual void playDeath()
  {
    DeathEmitter.Play();
  }
	
	protected virtual void onWeapontHitEventHandler(PankapuEventArgs args)
	{
		WeaponHitEvent e = args.Event as WeaponHitEvent;
		// IsBlocked may already be set by Modifier-priority handlers, such as those in
		// CrystalTurret and ZoldaBillyController. In that case no hit sound plays.
		if (e.Target == Actor && !e.IsBlocked)
		{
			HitEmitter.Play();
		}
	}
}
}
