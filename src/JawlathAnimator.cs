/*
 * Chooses the Jawlath's Spine animations each frame and in response to dispatcher events. LateRun
 * picks fall, zenith or rise from vertical velocity while airborne, and idle when the actor is
 * grounded and still. It does nothing while the actor is dizzy or attacking. Attacks raise
 * BlockingAnimationCount and play the base attack. A landing plays the recover clip or a postponed
 * death. Invoked spawns hide the mesh until the spawn effect raises DisplayBody, and a death ends
 * with the fade clip, whose end calls EndDespawn.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

namespace Pankapu
{
	public class JawlathAnimator : DizzyActorAnimator
	{
		public GravityActorMovementBehaviour Behaviour;

		public JawlathController Controller;

		public SkeletonAnimation Body;

		public const string DEATH_FADE_ANIMATION = "OK_death_fade";

		[Header("SpawnFX")]
		public Transform SpawnFxPosition;

		public Vector3 SpawnFxScale = Vector3.one;

		private EnemySpawnFx m_spawnFx;

		private Jawlath m_actor;

		private bool m_launchDeathOnGround;

		protected override void initializeVars()
		{
			m_launchDeathOnGround = false;
		}

		protected override void Awake()
		{
			base.Awake();
			m_actor = Actor as Jawlath;
			Skeleton = Body;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Behaviour = null;
			Controller = null;
			Body = null;
			SpawnFxPosition = null;
			m_spawnFx = null;
			m_actor = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if ((bool)m_actor.DeathFlame)
			{
				m_actor.DeathFlame.Disabled += onDeathFlameDisabledEventHandler;
			}
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, OnAttackStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, OnAttackEndEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Display, OnGroundChangeEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if ((bool)m_actor.DeathFlame)
			{
				m_actor.DeathFlame.Disabled -= onDeathFlameDisabledEventHandler;
			}
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, OnAttackStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, OnAttackEndEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Display, OnGroundChangeEventHandler);
		}

		private void onDeathFlameDisabledEventHandler(object sender, System.EventArgs e)
		{
			PlayAnimation(DEATH_FADE_ANIMATION, false, 0f, 0f);
		}

		public override void LateRun()
		{
			base.LateRun();
			// Also runs during a death despawn that is still waiting for the ground, so the fall
			// animations keep playing until the landing.
			if (MovableActor.IsInGame || (m_launchDeathOnGround && MovableActor.IsDespawning))
			{
				if (MovableActor.IsDizzy || m_actor.Weapon.IsAttacking)
				{
					return;
				}
				if (!MovableActor.IsGrounded)
				{
					// Velocity bands: below -1 is falling, from -1 up to 1 is the zenith, and 1 or
					// more is rising. For example, y = -0.5 plays JUMP_ZENITH. Each clip restarts
					// only if it is not already current.
					if (Behaviour.LocalVelocity.y < -1f)
					{
						if (Skeleton.AnimationName != JUMP_FALL)
						{
							PlayAnimation(JUMP_FALL, true, 0f, 0f);
						}
					}
					else if (Behaviour.LocalVelocity.y < 1f)
					{
						if (Skeleton.AnimationName != JUMP_ZENITH)
						{
							PlayAnimation(JUMP_ZENITH, false, 0f, 0f);
						}
					}
					else if (Skeleton.AnimationName != JUMP_RISE)
					{
						PlayAnimation(JUMP_RISE, false, 0f, 0f);
					}
				}
				else if (Mathf.Abs(Behaviour.LocalVelocity.x) < 0.01f && !m_actor.Weapon.IsAttacking && !Controller.IsJumping && (CurrentTrackEntry == null || CurrentTrackEntry.Animation.Name != STATIC))
				{
					PlayAnimation(IdleAnimation, true, 0f, 0f);
				}
			}
		}

		private void OnAttackStartEventHandler(PankapuEventArgs args)
		{
			AttackStartEvent attackStartEvent = (AttackStartEvent)args.Event;
			if (attackStartEvent.Weapon.Owner == Actor)
			{
				base.BlockingAnimationCount++;
				PlayBaseAttack(attackStartEvent.AttackId, attackStartEvent.Combo, false);
			}
		}

		private void OnAttackEndEventHandler(PankapuEventArgs args)
		{
			AttackEndEvent attackEndEvent = (AttackEndEvent)args.Event;
			if (attackEndEvent.Weapon.Owner == Actor)
			{
				base.BlockingAnimationCount--;
			}
		}

		private void OnGroundChangeEventHandler(PankapuEventArgs args)
		{
			GroundChangeEvent groundChangeEvent = (GroundChangeEvent)args.Event;
			if (groundChangeEvent.Target.Equals(Actor) && !(groundChangeEvent.NewGround == null) && !groundChangeEvent.FromSpawnFrame)
			{
				if (m_launchDeathOnGround)
				{
					m_launchDeathOnGround = false;
					playDeath();
				}
				else if (!Actor.IsDespawning && !Actor.IsDizzy && !m_actor.Weapon.IsAttacking)
				{
					// Unlike the attack, the recover clip here does not raise
					// BlockingAnimationCount.
					PlayAnimation(JUMP_RECOVER, false, 0f, 0f);
				}
			}
		}

		protected override void startSpawnImpl(SpawnStartEvent e)
		{
			base.startSpawnImpl(e);
			if (e.SpawnID == SPAWN_ID_INVOKED)
			{
				Skeleton.GetComponent<MeshRenderer>().enabled = false;
				// Creates the effect at SpawnFxPosition. The body stays hidden and the spawn
				// unfinished until the effect's DisplayBody event.
				m_spawnFx = EnemySpawnFxManager.Singleton.Display(SpawnFxPosition.position, SpawnFxScale, Actor);
				m_spawnFx.DisplayBody += onSpawnFxDisplayBodyEventHandler;
				m_spawnFx.gameObject.SetActive(true);
			}
		}

		private void onSpawnFxDisplayBodyEventHandler(object sender, System.EventArgs e)
		{
			// Unsubscribes and clears the reference before showing the body, so this handler
			// serves a single spawn effect.
			m_spawnFx.DisplayBody -= onSpawnFxDisplayBodyEventHandler;
			m_spawnFx = null;
			Skeleton.GetComponent<MeshRenderer>().enabled = true;
			Actor.EndSpawn();
		}

		protected override void despawnStartImpl(DespawnStartEvent e)
		{
			// An airborne death is postponed: LateRun keeps animating the fall, and the next
			// landing calls playDeath.
			if (e.DespawnID.Equals(DESPAWN_ID_DEATH))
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
			if (!m_actor.DeathFlame)
			{
				AddAnimation(DEATH_FADE_ANIMATION, false, 0f, 0f);
			}
			else
			{
				m_actor.SpawnFlame();
			}
		}

		protected override void onAnimationEndEventHandler(TrackEntry trackEntry)
		{
			base.onAnimationEndEventHandler(trackEntry);
			string name = trackEntry.Animation.Name;
			if (name == DEATH_FADE_ANIMATION)
			{
				Actor.EndDespawn();
			}
			// Any clip ending while the weapon attacks ends the current base attack, so the
			// attack's length follows its animation.
			if (m_actor.Weapon.IsAttacking)
			{
				m_actor.Weapon.EndAttackById(GetBaseAttackId(false));
			}
		}
	}
}
