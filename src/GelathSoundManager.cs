/*
 * Plays the Gelath's landing, jump and movement sounds in response to dispatcher events, each
 * filtered to this actor. The handlers are added on enable and removed on disable, at Condition
 * priority.
 */
#region using directives

using System;
using UnityEngine;

#endregion

namespace Pankapu
{
public class GelathSoundManager : EnemySoundManager
{
	public FMODUnity.StudioEventEmitter MoveEmitter;
  public FMODUnity.StudioEventEmitter JumpEmitter;
	public FMODUnity.StudioEventEmitter LandEmitter;
	
	/// <summary>
	/// Sets z to zero at start and keeps x and y, so the emitters sit on the 2D plane.
	/// </summary>
	private void Start() {
		Vector3 position = transform.position;
		position.z = 0f;
		transform.position = position;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		MoveEmitter = null;
		JumpEmitter = null;
		LandEmitter = null;
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
		
		EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, onGroundChangeEventHandler);
		EventDispatcher.Singleton.addEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Condition, onJumpStartEventHandler);
		EventDispatcher.Singleton.addEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Condition, onMovementStartEventHandler);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		
		EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, onGroundChangeEventHandler);
		EventDispatcher.Singleton.removeEventHandler(EEventType.JumpStart, EventDispatcher.EPriority.Condition, onJumpStartEventHandler);
		EventDispatcher.Singleton.removeEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Condition, onMovementStartEventHandler);
	}

	private void onGroundChangeEventHandler(PankapuEventArgs args)
	{
		GroundChangeEvent e = args.Event as GroundChangeEvent;
		// Same landing test as GelathAnimator: a non-null new ground that was not set during the
		// spawn frame, so the spawn placement plays no landing sound.
		if (e.Target.Equals(this.Actor) && e.NewGround != null && !e.FromSpawnFrame)
		{
			LandEmitter.Play();
		}
	}

	private void onJumpStartEventHandler(PankapuEventArgs args)
	{
		JumpStartEvent e = args.Event as JumpStartEvent;
		// Jump events arrive for every actor; only this actor's jumps play the sound.
		if (e.Target == this.Actor)
		{
			JumpEmitter.Play();
		}
	}

	private void onMovementStartEventHandler(PankapuEventArgs args)
	{
		MovementStartEvent e = args.Event as MovementStartEvent;
		if (e.Target == this.Actor)
		{
			MoveEmitter.Play();
		}
	}
}
}
