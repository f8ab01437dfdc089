/*
 * Plays this enemy's spin and transform sounds in response to global dispatcher events. Handlers
 * are registered at Display priority while the component is enabled and removed when it is
 * disabled, and each handler ignores events aimed at other actors. Movement start and end start
 * and stop the spin loop. A state change stops the spin while the actor is freezing; any other
 * state change plays the transform sound, including the one that leaves the freeze.
 */
using UnityEngine;

namespace Pankapu
{
	using FMODUnity;

	public class BeybladeSoundManager : EnemySoundManager<Beyblade>
	{
		public StudioEventEmitter SpinEmitter;
		public StudioEventEmitter TransformEmitter;

		protected override void OnEnable()
		{
			base.OnEnable();
			EventDispatcher.Singleton.addEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Display, onMovementStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.MovementEnd, EventDispatcher.EPriority.Display, onMovementEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.StateChange, EventDispatcher.EPriority.Display, onStateChangeEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Display, onMovementStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.MovementEnd, EventDispatcher.EPriority.Display, onMovementEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.StateChange, EventDispatcher.EPriority.Display, onStateChangeEventHandler);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Stops the spin on destroy so its sound does not outlive the object; Unity's bool
			// check skips an unassigned or destroyed emitter.
			if (SpinEmitter)
			{
				SpinEmitter.Stop();
			}
			SpinEmitter = null;
			TransformEmitter = null;
		}

		void onMovementStartEventHandler(PankapuEventArgs args)
		{
			MovementStartEvent ev = args.Event as MovementStartEvent;
			if (ev.Target == Actor)
			{
				SpinEmitter.Play();
			}
		}

		void onMovementEndEventHandler(PankapuEventArgs args)
		{
			MovementEndEvent ev = args.Event as MovementEndEvent;
			if (ev.Target == Actor)
			{
				SpinEmitter.Stop();
			}
		}

		private void onStateChangeEventHandler(PankapuEventArgs args)
		{
			StateChangeEvent ev = args.Event as StateChangeEvent;
			if (ev.Target == Actor)
			{
				if (Actor.IsFreezing)
				{
					SpinEmitter.Stop();
				}
				else
				{
					TransformEmitter.Play();
				}
			}
		}
	}
}
