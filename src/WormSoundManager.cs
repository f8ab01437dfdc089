/*
 * Plays the worm's sounds from its state and from global events. Appear or disappear plays when
 * its hidden state changes, attack plays when a weapon it owns starts attacking, and a movement
 * sound runs from movement start to movement end. Subscriptions made in OnEnable are undone in
 * OnDisable, which also stops the movement sound. The dispatcher events are shared by all actors,
 * so each handler filters on this worm.
 */
using UnityEngine;
using FMODUnity;

namespace Pankapu
{
	public class WormSoundManager : EnemySoundManager<Worm> 
	{
		public StudioEventEmitter AppearEmitter;
		public StudioEventEmitter DisappearEmitter;
		public StudioEventEmitter AttackEmitter;
		public StudioEventEmitter MoveEmitter;
		
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			AppearEmitter = null;
			DisappearEmitter = null;
			AttackEmitter = null;
			MoveEmitter = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			
			Actor.HidedInGroundChanged += onHidedInGroundChangedEventHandler;
			
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, onAttackStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Display, onMovementStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.MovementEnd, EventDispatcher.EPriority.Display, onMovementEndEventHandler);
		}
		
		protected override void OnDisable()
		{
			base.OnDisable();

			// Actor is checked because it may already be destroyed when this component is
			// disabled.
			if (Actor)
				Actor.HidedInGroundChanged -= onHidedInGroundChangedEventHandler;

			if (MoveEmitter)
				MoveEmitter.Stop();
			
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, onAttackStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.MovementStart, EventDispatcher.EPriority.Display, onMovementStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.MovementEnd, EventDispatcher.EPriority.Display, onMovementEndEventHandler);
		}

		private void onHidedInGroundChangedEventHandler(object sender, System.EventArgs e)
		{
			if (Actor.HidedInGround)
				DisappearEmitter.Play();
			else
				AppearEmitter.Play();
		}
		
		private void onAttackStartEventHandler(PankapuEventArgs args)
		{
			AttackStartEvent attackStartEvent = args.Event as AttackStartEvent;
			
			// Any weapon owned by the worm triggers the attack sound, not only one specific
			// weapon.
			if (attackStartEvent.Weapon.Owner == Actor)
				AttackEmitter.Play();
		}
		
		private void onMovementStartEventHandler(PankapuEventArgs args)
		{
			MovementStartEvent movementStartEvent = args.Event as MovementStartEvent;
			
			if (movementStartEvent.Target == Actor)
				MoveEmitter.Play();
		}
		
		private void onMovementEndEventHandler(PankapuEventArgs args)
		{
			MovementEndEvent movementEndEvent = args.Event as MovementEndEvent;
			
			if (movementEndEvent.Target == Actor)
				MoveEmitter.Stop();
		}
	}
}
