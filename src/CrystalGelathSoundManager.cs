/*
 * Plays the crystal enemy's move and crystal-break sounds. A moveStart event from the animator
 * plays the move sound, and that subscription follows enable and disable but is skipped when no
 * animator is set. The local crystal flag is set on each spawn of this actor, and the first
 * destructor hit after it plays the break sound instead of the base hit handling.
 */
using UnityEngine;

namespace Pankapu
{
	using FMODUnity;

	public class CrystalGelathSoundManager : EnemySoundManager
	{
		public ActorAnimator Animator;
		public StudioEventEmitter MoveEmitter;
		public StudioEventEmitter CrystalBreakEmitter;

		private bool m_invulnerable;

		private const string MOVE_START = "moveStart";

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Animator = null;
			MoveEmitter = null;
			CrystalBreakEmitter = null;

		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (Animator)
			{
				Animator.AnimationEvent += onAnimationEvent;
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if (Animator)
			{
				Animator.AnimationEvent -= onAnimationEvent;
			}
		}

		void onAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e)
		{
			if (e.Data.Name == MOVE_START)
			{
				MoveEmitter.Play();
			}
		}

		protected override void onSpawnStartEventHandler(PankapuEventArgs args)
		{
			base.onSpawnStartEventHandler(args);
			SpawnStartEvent ev = args.Event as SpawnStartEvent;
			if (ev.Target == Actor)
			{
				m_invulnerable = true;
			}
		}

		protected override void onWeapontHitEventHandler(PankapuEventArgs args)
		{
			WeaponHitEvent ev = args.Event as WeaponHitEvent;
			if (ev.Target == Actor && ev.Weapon.BraveryCrystalDestructor && m_invulnerable)
			{
				m_invulnerable = false;
				CrystalBreakEmitter.Play();
			}
			else
			{
				// Every other hit goes to the base handler, including destructor hits after the
				// crystal has broken.
				base.onWeapontHitEventHandler(args);
			}
		}
	}
}
