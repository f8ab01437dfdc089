/*
 * Animates the summoning enemy and sets the timing of its attack and death. AttackStart for the
 * actor's own weapon adds a blocking animation and plays the invoke startup then loop, and
 * AttackEnd removes it. PlayAttackRecover plays the recovery; when that ends, the weapon's attack
 * ends and IsPlayingAttackRecover, which PatrolChiiController checks, is cleared. Death and hit
 * animations have an invoke and a run variant, chosen from the animation currently playing.
 */
using System;
using UnityEngine;

namespace Pankapu
{
	public class PatrolChiiAnimator : DizzyActorAnimator
	{
		[Header("FXs")]
		public SkeletonAnimationController DeathFX;

		private PatrolChii m_actor;

		/// <summary>
		/// Names starting with this prefix mark the invoke set; death and hit reactions test it to
		/// pick their variant.
		/// </summary>
		public const string INVOKE_PREFIX = "OK_invoke";
		public const string INVOKE_STARTUP = "OK_invoke_01_startup";
		public const string INVOKE_LOOP = "OK_invoke_02_loop";
		public const string INVOKE_RECOVER = "OK_invoke_03_recover";
		public const string INVOKE_DEATH = "OK_invoke_death";
		public const string INVOKE_HIT = "OK_invoke_hit";
		public const string RUN_DEATH = "OK_run_death";
		public const string RUN_HIT = "OK_run_hit";

		public const string EXPLOSION_FX_EVENT = "explosion";

		private ActorAnimator.AnimationInfo[] m_attackStart = new ActorAnimator.AnimationInfo[]
		{
			new ActorAnimator.AnimationInfo(INVOKE_STARTUP, false, 0f, 0f),
			new ActorAnimator.AnimationInfo(INVOKE_LOOP, true, 0f, 0f)
		};
		public bool IsPlayingAttackRecover { get; private set; }

		protected override void initializeVars()
		{
		}

		protected override void Awake()
		{
			base.Awake();
			Skeleton = Skeletons[0];
			m_actor = (Actor as PatrolChii);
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
			AttackStartEvent ase = (args.Event as AttackStartEvent);
			// Both checks are needed: the owner test drops other actors' attacks, and the weapon
			// test drops any other weapon this actor owns.
			if ((ase.Weapon.Owner == Actor) && (ase.Weapon == m_actor.Weapon))
			{
				BlockingAnimationCount++;
				PlayAnimations(m_attackStart);
			}
		}

		private void onAttackEndEventHandler(PankapuEventArgs args)
		{
			AttackEndEvent ase = (args.Event as AttackEndEvent);
			if ((ase.Weapon.Owner == Actor) && (ase.Weapon == m_actor.Weapon))
			{
				BlockingAnimationCount--;
			}
		}

		public void PlayAttackRecover()
		{
			// Set before playing, so the controller stops driving the actor until the recovery
			// ends.
			IsPlayingAttackRecover = true;
			PlayAnimation(INVOKE_RECOVER, false, 0f, 0f);
		}

		protected override void despawnStartImpl(DespawnStartEvent e)
		{
			if (e.DespawnID.Equals(DESPAWN_ID_DEATH))
			{
				// Only the death despawn blocks and picks an animation; other despawn IDs do
				// nothing here.
				BlockingAnimationCount++;
				// Killed mid-summon, while OK_invoke_02_loop plays, the actor uses
				// OK_invoke_death; killed while running, it uses OK_run_death.
				if (CurrentTrackEntry.Animation.Name.StartsWith(INVOKE_PREFIX))
				{
                    PlayAnimation(INVOKE_DEATH, false, 0f, 0f);
                }
				else
				{
					PlayAnimation(RUN_DEATH, false, 0f, 0f);
				}
			}
		}

		protected override void PlayAppropriateAnimationImpl()
		{
			PlayAnimation(RUN, false, 0f, 0f);
		}

		protected override void startDizziness(DizzinnessStartEvent e, out bool stopDizzinessAtAnimationEnd, out string animation)
		{
			switch (e.Reason)
			{
				case EDizzinessReason.AttackHit:
				case EDizzinessReason.ActorHit:
				case EDizzinessReason.LethalZone:
				{
					stopDizzinessAtAnimationEnd = true;

					// Same variant choice as for death: a hit during the invoke set uses
					// OK_invoke_hit, otherwise OK_run_hit, and dizziness stops when it ends.
					if (CurrentTrackEntry.Animation.Name.StartsWith(INVOKE_PREFIX))
					{
						animation = INVOKE_HIT;
					}
					else
					{
						animation = RUN_HIT;
					}
					BlockingAnimationCount++;
					PlayAnimation(animation, false, 0f, 0f);

					break;
				}
				default:
				{
					// Other reasons play nothing and don't stop dizziness at animation end.
					stopDizzinessAtAnimationEnd = false;
					animation = string.Empty;
				}
				break;
			}
		}

		protected override void onAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e)
		{
			base.onAnimationEvent(trackEntry, e);

			if (e.Data.Name == EXPLOSION_FX_EVENT)
			{
				// The explosion is timed by an event inside the animation, not by the death
				// animation's end.
				DeathFX.gameObject.SetActive(true);
			}
		}

		protected override void onAnimationEndEventHandler(Spine.TrackEntry trackEntry)
		{
			base.onAnimationEndEventHandler(trackEntry);

			string animationName = trackEntry.Animation.Name;
			if ((animationName == INVOKE_DEATH) || (animationName == RUN_DEATH))
			{
				// The despawn finishes only after either death animation completes.
				Actor.EndDespawn();
			}
			else if (animationName == INVOKE_RECOVER)
			{
				// The weapon's attack ends only here, after recovery; the flag is cleared so the
				// controller resumes on its next frame.
				m_actor.Weapon.EndAttack(false);
				IsPlayingAttackRecover = false;
			}
		}
	}
}
