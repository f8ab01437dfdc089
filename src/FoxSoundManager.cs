/*
 * Plays the fox's sound emitters in response to two sources. One is the Spine animation starts and
 * animation events raised by the target's animator. The other is game events from the global
 * dispatcher, filtered down to the fox or its weapons. Handlers are added in OnEnable and removed
 * in OnDisable with the same event types and priority, so the two lists must be kept in step. The
 * emitter and target references are assigned from outside and cleared on destroy.
 */
using FMODUnity;
using UnityEngine;

namespace Pankapu {
	public class FoxSoundManager : MonoBehaviour {
		public Fox						Target;
		public ActorAnimator			TargetAnimator;

		public StudioEventEmitter		HitEmitter;
		public StudioEventEmitter		DeathEmitter;
		public StudioEventEmitter		FlameThrowerWarningEmitter;
		public StudioEventEmitter		FlameThrowerAttackEmitter;
		public StudioEventEmitter		FireCircleEmitter;
		public StudioEventEmitter		ChargeJumpEmitter;
		public StudioEventEmitter		ChargeHitWallEmitter;
		public StudioEventEmitter		AttackJumpEmitter;
		public StudioEventEmitter		LandEmitter;
		public StudioEventEmitter		TurnEmitter;
		public StudioEventEmitter		SwitchStateEmitter;
		public StudioEventEmitter		ScrapEmitter;
		public StudioEventEmitter		RunEmitter;

		//**********************************************************

		private void OnDestroy() {
			Target						= null;
			TargetAnimator				= null;
			HitEmitter					= null;
			DeathEmitter				= null;
			FlameThrowerWarningEmitter	= null;
			FlameThrowerAttackEmitter	= null;
			FireCircleEmitter			= null;
			ChargeJumpEmitter			= null;
			ChargeHitWallEmitter		= null;
			AttackJumpEmitter			= null;
			LandEmitter					= null;
			TurnEmitter					= null;
			SwitchStateEmitter			= null;
			ScrapEmitter				= null;
			RunEmitter					= null;
		}

		private void OnEnable() {
			TargetAnimator.AnimationStart						+= onAnimationStartEventHandler;
			TargetAnimator.AnimationEvent						+= onAnimationEvent;
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart,		EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd,			EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart,		EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit,			EventDispatcher.EPriority.Condition, onWeaponHitEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponActivation,	EventDispatcher.EPriority.Condition, onWeaponActivationEventHandler);
		}

		private void OnDisable() {
			// Unity's overloaded bool check is false for a destroyed object, so a torn-down
			// animator is skipped instead of throwing while its handlers are removed.
			if (TargetAnimator) {
				TargetAnimator.AnimationStart					-= onAnimationStartEventHandler;
				TargetAnimator.AnimationEvent					-= onAnimationEvent;
			}
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart,		EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd,			EventDispatcher.EPriority.Condition, onAttackEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart,		EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit,			EventDispatcher.EPriority.Condition, onWeaponHitEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponActivation,	EventDispatcher.EPriority.Condition, onWeaponActivationEventHandler);
		}

		//**********************************************************

		private void onAnimationStartEventHandler(Spine.TrackEntry trackEntry) {
			string animation = trackEntry.Animation.Name; 

			// Matching is on the exact animation name; any other animation start plays nothing.
			switch (animation) {
			case "OK_firearc_air":
				AttackJumpEmitter.Play();
				break;
			case "OK_rushquick_03_recover":
				TurnEmitter.Play();
				break;
			}
		}
		//**********************************************************

		private void onAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e) {
			string eventName = e.data.Name; 

			// Spine event names not listed here are ignored.
			switch (eventName) {
			case "jumpEnd":
				LandEmitter.Play();
				break;
			case "runSmoke":
				ScrapEmitter.Play();
				break;
			case "footstep":
				RunEmitter.Play();
				break;
			case "burst":
				SwitchStateEmitter.Play();
				break;
			}
		}

		//**********************************************************

		private void onAttackStartEventHandler(PankapuEventArgs args) {
			// The cast gives null for any other event class, and e is used without a check, so
			// this handler expects only AttackStartEvent instances for this event type; the other
			// handlers below follow the same rule.
			var e = args.Event as AttackStartEvent;

			// The flame thrower is tested first, so it only gets the warning sound. Any other
			// projectile weapon owned by the fox gets the fire-circle sound, and weapons of other
			// owners play nothing.
			if (e.Weapon == Target.FlameThrower) {
				FlameThrowerWarningEmitter.Play();
			} else
			if (e.Weapon.Owner			== Target 
			&& 	e.Weapon.IsProjectile	== true) {
				FireCircleEmitter.Play();
			}
		}
		//**********************************************************

		private void onAttackEndEventHandler(PankapuEventArgs args) {
			var e = args.Event as AttackEndEvent;

			// The attack sound is stopped only when the flame-thrower attack ends while the fox is
			// freezing; in every other case this handler leaves the emitter playing.
			if (e.Weapon == Target.FlameThrower
			&& 	Target.IsFreezing == true) {
				FlameThrowerAttackEmitter.Stop();
			}
		}
		//**********************************************************

		private void onDespawnStartEventHandler(PankapuEventArgs args) {
			var e = args.Event as DespawnStartEvent;

			if (e.Target == Target) {
				DeathEmitter.Play();
			}
		}

		//**********************************************************

		private void onWeaponActivationEventHandler(PankapuEventArgs args) {
			var e = args.Event as WeaponActivationEvent;

			// Pairs with the warning played at attack start: the warning sounds when the attack
			// begins, and the attack sound when the weapon activates.
			if (e.Weapon == Target.FlameThrower) {
				FlameThrowerAttackEmitter.Play();
			}
		}

		//**********************************************************

		private void onWeaponHitEventHandler(PankapuEventArgs args) {
			var e = args.Event as WeaponHitEvent;

			// Hits on the fox that are blocked make no hit sound.
			if (e.Target == Target && e.IsBlocked == false) {
				HitEmitter.Play();
			}
		}
	}
}
