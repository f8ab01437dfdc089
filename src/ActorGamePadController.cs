/*
 * Turns combat events that involve one actor into controller rumble through GamePadManager. While
 * enabled it listens to four event types, and each handler filters for its own Actor: hits it
 * blocks, life it loses, grapples it blocks, and weapon hits it lands or blocks. Losing life gives
 * a full-strength vibration lasting 0.2; every other case gives half strength for 0.1.
 */
using UnityEngine;
using Pankapu;

namespace Pankapu
{
	#region ActorGamePadController

    public class ActorGamePadController : MonoBehaviour
    {
		#region Fields

		public Actor Actor;

		#endregion

		#region Methods

		private void OnEnable()
		{
			EventDispatcher.Singleton.addEventHandler( EEventType.ActorHit, EventDispatcher.EPriority.Condition, OnActorHitEventHandler );
			EventDispatcher.Singleton.addEventHandler( EEventType.WeaponGrappleTry, EventDispatcher.EPriority.Condition, OnWeaponGrappleTryEventHandler );
			EventDispatcher.Singleton.addEventHandler( EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, OnLifePointsChangeEventHandler );
			EventDispatcher.Singleton.addEventHandler( EEventType.WeaponHit, EventDispatcher.EPriority.Condition, OnWeaponHitEventHandler );
		}

		private void OnDisable()
		{
			EventDispatcher.Singleton.removeEventHandler( EEventType.ActorHit, EventDispatcher.EPriority.Condition, OnActorHitEventHandler );
			EventDispatcher.Singleton.removeEventHandler( EEventType.LifePointsChange, EventDispatcher.EPriority.Condition, OnLifePointsChangeEventHandler );
			EventDispatcher.Singleton.removeEventHandler( EEventType.WeaponGrappleTry, EventDispatcher.EPriority.Condition, OnWeaponGrappleTryEventHandler );
			EventDispatcher.Singleton.removeEventHandler( EEventType.WeaponHit, EventDispatcher.EPriority.Condition, OnWeaponHitEventHandler );
		}

		private void OnActorHitEventHandler( PankapuEventArgs args )
		{
			var e = args.Event as ActorHitEvent;
			// Rumbles only when this actor is among the blockers and the other actor deals
			// positive contact damage, so harmless contact gives no feedback.
			if ( e.BlockingActors.Contains( Actor ) && e.FindOtherActor( Actor ).ActorHitDamages > 0f )
			{
				GamePadManager.Singleton.SetVibration( 0.5f, 0.5f, 0.1f );
			}
		}

		private void OnLifePointsChangeEventHandler( PankapuEventArgs args )
		{
			var e = args.Event as LifePointsChangeEvent;
			// Only a decrease counts; healing or an unchanged value gives no rumble.
			if ( e.Target.Equals(Actor) && e.NewValue < e.OldValue )
			{
				GamePadManager.Singleton.SetVibration( 1f, 1f, 0.2f );
			}
		}

		private void OnWeaponGrappleTryEventHandler( PankapuEventArgs args )
		{
			var e = args.Event as WeaponGrappleTryEvent;
			if ( e.Targets.Contains( Actor as MovableActor ) && e.IsBlocked )
			{
				GamePadManager.Singleton.SetVibration( 0.5f, 0.5f, 0.1f );
			}
		}

		private void OnWeaponHitEventHandler( PankapuEventArgs args )
		{
			var e = args.Event as WeaponHitEvent;
			// An unblocked hit by this actor's own weapon rumbles only for Slash and
			// HitableObstacle. A blocked hit falls to the else branch, which rumbles only when
			// this actor is the target.
			if ( e.Weapon.Owner == Actor && !e.IsBlocked )
			{
				if ( e.WeaponHitType == EWeaponHitType.Slash || e.WeaponHitType == EWeaponHitType.HitableObstacle )
				{
					GamePadManager.Singleton.SetVibration( 0.5f, 0.5f, 0.1f );
				}
			}
			else if ( e.Target == Actor && e.IsBlocked )
			{
				GamePadManager.Singleton.SetVibration( 0.5f, 0.5f, 0.1f );
			}
		}

		#endregion
	}

	#endregion
}
