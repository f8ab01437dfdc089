/*
 * Animates GunChii. Run is the base animation. While its own weapon attacks, a startup animation
 * plays, then a loop. A recover animation ends the attack, and a death animation ends the despawn.
 * Attack start raises BlockingAnimationCount and attack end lowers it. An animation event named by
 * EXPLOSION_FX_EVENT turns on the death effect.
 */
using UnityEngine;
using Spine;

namespace Pankapu
{
	public class GunChiiAnimator : DizzyActorAnimator 
	{
		public const string ATTACK_STARTUP = "OK_attack_01_startup";
		public const string ATTACK_LOOP = "OK_attack_02_loop";
		public const string ATTACK_RECOVER = "OK_attack_03_recover";
		public const string EXPLOSION_FX_EVENT = "explosion";

		[Header("FXs")]
		public SkeletonAnimationController DeathFX;

		private GunChii m_actor;
		public bool IsPlayingAttackRecover { get; private set; }



		protected override void initializeVars()
		{
			
		}

		protected override void Awake()
		{
			base.Awake();
			
			Skeleton = Skeletons[0];
			m_actor = Actor as GunChii;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			DeathFX = null;
			
            m_actor = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, onAttackStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, onAttackEndEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, onAttackStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, onAttackEndEventHandler);
		}

		private void onAttackStartEventHandler(PankapuEventArgs args)
		{
			AttackStartEvent attackStartEvent = args.Event as AttackStartEvent;
			
			// Both checks are needed: the weapon must belong to this actor and must also be its
			// Weapon field, not some other weapon it owns.
			if (attackStartEvent.Weapon.Owner == Actor && attackStartEvent.Weapon == m_actor.Weapon)
			{
				++BlockingAnimationCount;
				// The startup plays once, then the loop repeats until another animation replaces
				// it.
				PlayAnimations(new AnimationInfo(ATTACK_STARTUP), new AnimationInfo(ATTACK_LOOP, true));
			}
		}

		private void onAttackEndEventHandler(PankapuEventArgs args)
		{
			AttackEndEvent attackEndEvent = args.Event as AttackEndEvent;
			
			if (attackEndEvent.Weapon.Owner == Actor && attackEndEvent.Weapon == m_actor.Weapon)
			{
				--BlockingAnimationCount;
			}
		}

		protected override void despawnStartImpl(DespawnStartEvent e)
		{
			// Only a death despawn plays an animation here, and the base implementation is not
			// called.
			if (e.DespawnID.Equals(DESPAWN_ID_DEATH))
			{
				++BlockingAnimationCount;
				PlayAnimation(DEATH);
			}
		}

		protected override void PlayAppropriateAnimationImpl()
		{
			PlayAnimation(RUN);
		}

		/// <summary>
		/// The attack ends only when ATTACK_RECOVER finishes. At that point EndAttack(false) is
		/// called and the flag is cleared.
		/// </summary>
		public void PlayAttackRecover()
		{
			IsPlayingAttackRecover = true;
			PlayAnimation(ATTACK_RECOVER);
		}

		protected override void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
		{
			base.onAnimationEvent(trackEntry, e);
			
			// The death effect is shown at the event frame of the animation, not at its end.
			if (e.Data.Name == EXPLOSION_FX_EVENT)
				DeathFX.gameObject.SetActive(true);
		}

		protected override void onAnimationEndEventHandler(TrackEntry trackEntry)
		{
			base.onAnimationEndEventHandler(trackEntry);
			
			string animationName = trackEntry.Animation.Name;

			if (animationName == DEATH)
			{
				Actor.EndDespawn();
			}
			else if (animationName == ATTACK_RECOVER)
			{
				m_actor.Weapon.EndAttack(false);
				IsPlayingAttackRecover = false;
			}
		}
	}
}
