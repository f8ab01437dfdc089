/*
 * Adds boss sounds to the enemy sound handling. It plays an attack sound when the boss's weapon
 * starts an attack, a jump sound on a "Jump" despawn, and a stun sound on the Spine event
 * "StunSFX". A boss death sound plays alongside the regular death sound. The Spine event hook is
 * attached in Awake and detached in OnDestroy, and the attack handler follows OnEnable and
 * OnDisable like the base handlers.
 */
using UnityEngine;
using Pankapu;
using Spine.Unity;
using Spine;

namespace Pankapu
{
public class ZoldaBillySoundManager : EnemySoundManager<ZoldaBilly>
{
	// PUBLIC //

  public ActorAnimator Animator;

	public FMODUnity.StudioEventEmitter AttackEmitter;
	public FMODUnity.StudioEventEmitter JumpEmitter;
	public FMODUnity.StudioEventEmitter StunEmitter;
	public FMODUnity.StudioEventEmitter BossDeathEmitter;

	// PRIVATE //
	
  void Awake()
  {
    Animator.AnimationEvent += onAnimationEvent;
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();
    
    if (Animator)
    {
      Animator.AnimationEvent -= onAnimationEvent;
    }
    Animator = null;
    AttackEmitter = null;
    JumpEmitter = null;
    StunEmitter = null;
    BossDeathEmitter = null;
  }
    
  private void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
  {
    // Matches the Spine event by its data name; other animation events are ignored.
    if (e.Data.Name.Equals("StunSFX"))
    {
      StunEmitter.Play();
    }
  }

  protected override void OnEnable ()
  {
    base.OnEnable();
    
    EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
  }
  
  protected override void OnDisable ()
  {
    base.OnDisable();
    
    EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
  }
  
  private void onAttackStartEventHandler(PankapuEventArgs args)
  {
    AttackStartEvent e = args.Event as AttackStartEvent;
    // Only attacks whose weapon owner is this boss play the attack sound.
    if (e.Weapon.Owner == Actor)
    {
      AttackEmitter.Play();
    }
  }

  protected override void onDespawnStartEventHandler(PankapuEventArgs args)
  {
    // The base handler runs first and may play the death sound for this same despawn. A "Jump"
    // despawn plays it only if the boss is already dead.
    base.onDespawnStartEventHandler(args);

    DespawnStartEvent e = args.Event as DespawnStartEvent;
    if (e.Target == Actor && e.DespawnID == "Jump")
    {
      JumpEmitter.Play();
    }
  }

  protected override void playDeath()
  {
    // The death case plays both the shared death emitter and the boss-specific one.
    base.playDeath();
    BossDeathEmitter.Play();
  }
}
}
