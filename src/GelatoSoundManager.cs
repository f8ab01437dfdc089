/*
 * Plays the Gelato's movement sound on each MovementStart event for this actor; the handler is
 * added on enable and removed on disable, at Condition priority.
 */
#region using directives

using UnityEngine;

#endregion

namespace Pankapu
{
public class GelatoSoundManager : EnemySoundManager
{
	public FMODUnity.StudioEventEmitter MoveEmitter;

	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		MoveEmitter = null;
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
		
		EventDispatcher.Singleton.addEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Condition, onMovementStartEventHandler);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		
		EventDispatcher.Singleton.removeEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Condition, onMovementStartEventHandler);
	}
	
	private void onMovementStartEventHandler(PankapuEventArgs args)
	{
		MovementStartEvent e = args.Event as MovementStartEvent;
		// Movement events arrive for every actor; only this actor's events play the sound.
		if (e.Target == this.Actor)
		{
			MoveEmitter.Play();
		}
	}
}
}
