/*
 * Drives the Spine animations of an ItopianBall from dispatcher events and from its own
 * animation-end callbacks. Attacks, landings, scans and deaths each raise BlockingAnimationCount
 * and play a one-shot clip, and the matching AttackEnd event or clip end lowers it again. If the
 * actor is airborne when a death despawn starts, the death waits for the next real landing. The
 * fade clip's end is what finally calls EndDespawn. Awake must set m_actor before OnEnable reads
 * its DeathFlame, and handlers registered in OnEnable are removed in OnDisable.
 */
using Spine;
using UnityEngine;

namespace Pankapu
{
	public class ItopianBallAnimator : GravityActorAnimator
	{
		public GravityBehaviourSelector GravityBehaviourSelector;

		private ItopianBall m_actor;

		public const string ATTACK_ANIMATION = "OK_attack";

		public const string DEATH_FADE_ANIMATION = "OK_death_fade";

		public const string SCAN_ANIMATION = "OK_scan";

		/// <summary>
		/// Set when a death despawn starts in the air. The next real landing consumes it and plays
		/// the death instead of the recover clip.
		/// </summary>
		private bool m_launchDeathOnGround;

		/// <summary>
		/// Marks that this class raised BlockingAnimationCount for JUMP_RECOVER, so the end
		/// callback only decrements a count it owns.
		/// </summary>
		private bool m_isRecovering;

		public bool IsPlayingScan
		{
			get;
			private set;
		}

		protected override void Awake()
		{
			base.Awake();
			m_actor = Actor as ItopianBall;
			Skeleton = Skeletons[0];
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			GravityBehaviourSelector = null;
			m_actor = null;
		}

		protected override void initializeVars()
		{
			m_launchDeathOnGround = false;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			// The flame is optional. Unity's bool conversion skips a missing or destroyed one, and
			// with no flame playDeath queues the fade itself.
			if ((bool)m_actor.DeathFlame)
			{
				m_actor.DeathFlame.Disabled += onDeathFlameDisabledEventHandler;
			}
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, onAttackStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, onAttackEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Display, onGroundChangeEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if ((bool)m_actor.DeathFlame)
			{
				m_actor.DeathFlame.Disabled -= onDeathFlameDisabledEventHandler;
			}
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, onAttackStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, onAttackEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Display, onGroundChangeEventHandler);
		}

		private void onDeathFlameDisabledEventHandler(object sender, System.EventArgs e)
		{
			PlayAnimation(DEATH_FADE_ANIMATION, false, 0f, 0f);
		}

		private void onAttackStartEventHandler(PankapuEventArgs args)
		{
			AttackStartEvent attackStartEvent = (AttackStartEvent)args.Event;
			// The dispatcher is shared by all actors, so only this actor's weapon counts. Each
			// counted start pairs with the decrement in onAttackEndEventHandler.
			if (attackStartEvent.Weapon.Owner == Actor)
			{
				base.BlockingAnimationCount++;
				PlayAnimation(ATTACK_ANIMATION, false, 0f, 0f);
			}
		}

		private void onAttackEndEventHandler(PankapuEventArgs args)
		{
			AttackEndEvent attackEndEvent = (AttackEndEvent)args.Event;
			if (attackEndEvent.Weapon.Owner == Actor)
			{
				base.BlockingAnimationCount--;
			}
		}

		private void onGroundChangeEventHandler(PankapuEventArgs args)
		{
			GroundChangeEvent groundChangeEvent = (GroundChangeEvent)args.Event;
			// Ignores other actors, take-offs where NewGround is null, and the grounding reported
			// on the spawn frame.
			if (groundChangeEvent.Target.Equals(Actor) && !(groundChangeEvent.NewGround == null) && !groundChangeEvent.FromSpawnFrame)
			{
				if (m_launchDeathOnGround)
				{
					m_launchDeathOnGround = false;
					playDeath();
				}
				else if (!Actor.IsDespawning && !Actor.IsDizzy && !m_actor.Weapon.IsAttacking)
				{
					base.BlockingAnimationCount++;
					m_isRecovering = true;
					PlayAnimation(JUMP_RECOVER, false, 0f, 0f);
				}
			}
		}

		public void PlayScan()
		{
			// Released when the scan animation ends, which also clears IsPlayingScan.
			base.BlockingAnimationCount++;
			IsPlayingScan = true;
			PlayAnimation(SCAN_ANIMATION, false, 0f, 0f);
		}

		protected override void despawnStartImpl(DespawnStartEvent e)
		{
			base.despawnStartImpl(e);
			if (e.DespawnID == DESPAWN_ID_DEATH)
			{
				if (Actor.IsGrounded)
				{
					playDeath();
				}
				else
				{
					m_launchDeathOnGround = true;
				}
			}
		}

		private void playDeath()
		{
			base.BlockingAnimationCount++;
			PlayAnimation(DEATH, false, 0f, 0f);
			// Without a flame, the fade is queued right after DEATH on the same track. With a
			// flame, onDeathFlameDisabledEventHandler plays it later. Either way the fade's end
			// calls EndDespawn.
			if (!m_actor.DeathFlame)
			{
				AddAnimation(DEATH_FADE_ANIMATION, false, 0f, 0f);
			}
		}

		protected override void onAnimationEndEventHandler(TrackEntry trackEntry)
		{
			base.onAnimationEndEventHandler(trackEntry);
			string name = trackEntry.Animation.Name;
			if (name.Equals(DEATH_FADE_ANIMATION))
			{
				Actor.EndDespawn();
			}
			else if (name == JUMP_RECOVER)
			{
				if (m_isRecovering)
				{
					m_isRecovering = false;
					base.BlockingAnimationCount--;
				}
			}
			else if (name == ATTACK_ANIMATION)
			{
				// The attack lasts as long as its clip: finishing ATTACK_ANIMATION ends the
				// weapon's attack.
				m_actor.Weapon.EndAttack(false);
			}
			else if (name == SCAN_ANIMATION)
			{
				if (IsPlayingScan)
				{
					IsPlayingScan = false;
					base.BlockingAnimationCount--;
				}
			}
		}
	}
}
