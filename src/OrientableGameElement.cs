/*
 * Game element that turns to face the way given by Orientation events aimed at it, listening only
 * between OnEnable and OnDisable.
 */
using UnityEngine;

namespace Pankapu
{
	public class OrientableGameElement : GameElement
	{
		protected override void OnEnable()
		{
			base.OnEnable();
			EventDispatcher.Singleton.addEventHandler(EEventType.Orientation, EventDispatcher.EPriority.Indicator, this.OnOrientationEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			EventDispatcher.Singleton.removeEventHandler(EEventType.Orientation, EventDispatcher.EPriority.Indicator, this.OnOrientationEventHandler);
		}

		private void OnOrientationEventHandler(PankapuEventArgs args)
		{
			OrientationEvent orientationChangeEvent = args.Event as OrientationEvent;
			// Every orientable element receives each Orientation event, so only the one named as
			// Target turns.
			if (orientationChangeEvent.Target == this)
			{
				switch (args.Priority)
				{
					case EventDispatcher.EPriority.Indicator:
						LookingToTheRight = orientationChangeEvent.LookingToTheRight;
						break;
				}
			}
		}
	}
}
