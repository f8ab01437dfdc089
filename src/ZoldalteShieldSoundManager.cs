/*
 * Plays FMOD sounds for a ZoldateShield enemy in response to Spine animation events and to global
 * events from the EventDispatcher. A "footstep" animation event plays the footstep emitter. Attack
 * start and end events for the actor's two shield weapons start and stop the melee and charge
 * sounds, and a charge end also plays a separate stop sound. A dodge-caused dizziness of this
 * actor plays the stun sound, and weapon hits play either a blocked-hit or a shield-impact sound.
 * The Spine subscription lasts from Start to OnDestroy, while the dispatcher handlers last from
 * OnEnable to OnDisable.
 */
using UnityEngine;
using Spine;
using FMODUnity;

namespace Pankapu
{
	public class ZoldalteShieldSoundManager : EnemySoundManager<ZoldateShield>
	{
		public ActorAnimator			Animator;
		public StudioEventEmitter		MeleeAttackEmitter;
		public StudioEventEmitter		ChargeAttackEmitter;
		public StudioEventEmitter		StunEmitter;
		public StudioEventEmitter		HitBlockedEmitter;
		public StudioEventEmitter		ShieldImpactEmitter;
		public StudioEventEmitter		FootstepEmitter;
		public StudioEventEmitter		ChargeStopEmitter;
		
		#region MonoBehaviour
		
		private void Start()
		{
			// A new delegate built from the same method can still be removed with -= in OnDestroy,
			// because C# delegates compare equal by target and method.
			Animator.AnimationEvent += new Spine.AnimationState.TrackEntryEventDelegate(onAnimationEventHandler);
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Skips the unsubscribe when the animator reference tests false.
			if (Animator)
			{
				Animator.AnimationEvent -= new Spine.AnimationState.TrackEntryEventDelegate(onAnimationEventHandler);
			}
			Animator = null;
			MeleeAttackEmitter = null;
			ChargeAttackEmitter = null;
			StunEmitter = null;
			HitBlockedEmitter = null;
			ShieldImpactEmitter = null;
			FootstepEmitter = null;
			ChargeStopEmitter = null;
		}
		#endregion MonoBehaviour
		
		#region BaseMonoBehaviour
		
		protected override void OnEnable()
		{
			base.OnEnable();
			
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, new PankapuEventHandler(onAttackStartEventHandler));
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, new PankapuEventHandler(onAttackEndEventHandler));
			EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Condition, new PankapuEventHandler(onDizzinessStartEventHandler));
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, new PankapuEventHandler(onWeaponHitEventHandler));
		}
		
		protected override void OnDisable()
		{
			base.OnDisable();

			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, new PankapuEventHandler(onAttackStartEventHandler));
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, new PankapuEventHandler(onAttackEndEventHandler));
			EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Condition, new PankapuEventHandler(onDizzinessStartEventHandler));
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, new PankapuEventHandler(onWeaponHitEventHandler));
		}
		#endregion BaseMonoBehaviour
		
		private const string FOOTSTEP = "footstep";
		
		private void onAnimationEventHandler(TrackEntry trackEntry, Spine.Event e)
		{
			// Events with any other name are ignored, so only footstep keys on the animation
			// timeline produce sound.
			if(e.Data.Name == FOOTSTEP)
			{
				FootstepEmitter.Play();
			}
		}
		
		#region event handlers
		
		private	void onAttackStartEventHandler(PankapuEventArgs args)
		{
			AttackStartEvent e = args.Event as AttackStartEvent;
			// Compares against this actor's own weapons, so attacks by any other actor's weapons
			// match neither branch and stay silent.
			if(e.Weapon == Actor.ShieldMelee)
			{
				MeleeAttackEmitter.Play();
			}
			else if(e.Weapon == Actor.ShieldCharge)
			{
				ChargeAttackEmitter.Play();
			}
		}
		
		private	void onAttackEndEventHandler(PankapuEventArgs args)
		{
			AttackEndEvent e = args.Event as AttackEndEvent;
			if(e.Weapon == Actor.ShieldMelee)
			{
				MeleeAttackEmitter.Stop();
			}
			else if(e.Weapon == Actor.ShieldCharge)
			{
				// The charge loop is stopped and a distinct stop sound follows, while a melee end
				// only stops its emitter.
				ChargeAttackEmitter.Stop();
				ChargeStopEmitter.Play();
			}
		}
		
		private void onDizzinessStartEventHandler(PankapuEventArgs args)
		{
			DizzinnessStartEvent e = args.Event as DizzinnessStartEvent;
			// Dizziness from any reason other than Dodge, or on another actor, plays nothing.
			if(e.Actor == Actor && e.Reason == EDizzinessReason.Dodge)
			{
				StunEmitter.Play();
			}
		}
		
		private void onWeaponHitEventHandler(PankapuEventArgs args)
		{
			WeaponHitEvent e = args.Event as WeaponHitEvent;
			// A blocked hit on this actor takes precedence, so the impact sound plays only for
			// hits by this actor's charge that did not already match the blocked case, on
			// whichever target.
			if(e.Target == Actor && e.IsBlocked)
			{
				HitBlockedEmitter.Play();
			}
			else if (e.Weapon == Actor.ShieldCharge)
			{
				ShieldImpactEmitter.Play();
			}
		}
		
		#endregion event handlers
	}
}
