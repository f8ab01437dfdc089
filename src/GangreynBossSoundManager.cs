/*
 * Plays boss sounds in response to Spine animation events and dispatcher events. It plays a phase
 * sound on the burst event, a throw sound when the projectile thrower starts an attack, a hit
 * sound on unblocked hits to the boss, and a death sound when the dead boss starts despawning.
 * Handlers are added in OnEnable and removed in OnDisable.
 */
using UnityEngine;

namespace Pankapu
{
	public class GangreynBossSoundManager : MonoBehaviour
	{
		public GangreynBoss Target;
		public GangreynBossAnimator TargetAnimator;
		public FMODUnity.StudioEventEmitter ThrowProjectileEmitter;
		public FMODUnity.StudioEventEmitter HitEmitter;
		public FMODUnity.StudioEventEmitter PhaseEmitter;
		public FMODUnity.StudioEventEmitter DeathEmitter;

		private void OnDestroy()
		{
			Target = null;
			TargetAnimator = null;
			ThrowProjectileEmitter = null;
			HitEmitter = null;
			PhaseEmitter = null;
			DeathEmitter = null;
		}

		private void OnEnable()
		{
			// The animator subscription is skipped when TargetAnimator is unset. OnDisable makes
			// the same check, so subscribe and unsubscribe stay paired.
			if (TargetAnimator) { TargetAnimator.AnimationEvent += onAnimationEvent; }
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, onWeaponHitEventHandler);
		}

		private void OnDisable()
		{
			if(TargetAnimator) { TargetAnimator.AnimationEvent -= onAnimationEvent; }
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, onWeaponHitEventHandler);
		}

		private void onAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e)
		{
			if(e.Data.Name == "burst")
			{
				PhaseEmitter.Play();
			}
		}

		private void onAttackStartEventHandler(PankapuEventArgs args)
		{
			var evt = args.Event as AttackStartEvent;
			if (evt.Weapon == Target.ProjectileThrower)
			{
				ThrowProjectileEmitter.Play();
			}
		}

		private void onDespawnStartEventHandler(PankapuEventArgs args)
		{
			var evt = args.Event as DespawnStartEvent;
			// Despawning alone is not enough; IsDead must also hold, so a despawn of a living boss
			// plays nothing.
			if (evt.Target == Target && Target.IsDead)
			{
				DeathEmitter.Play();
			}
		}

		private void onWeaponHitEventHandler(PankapuEventArgs args)
		{
			var evt = args.Event as WeaponHitEvent;
			if (evt.Target == Target && !evt.IsBlocked)
			{
				HitEmitter.Play();
			}
		}
	}
}
