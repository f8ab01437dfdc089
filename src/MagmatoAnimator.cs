/*
 * Plays the Magmato's Spine animations and turns Spine animation events into gameplay. Events
 * named startMoving and endMoving start and stop the actor's movement, and spit activates SpitFX,
 * so the timing of running and spitting lives in the animation data. LateRun falls back to idle
 * only when the actor is grounded and still and none of the controller's run or explosion states
 * is active. A death despawn ends either when the DEATH clip finishes or when ExplosionZone is
 * disabled.
 */
using Spine;
using UnityEngine;
using Spine.Unity;

namespace Pankapu
{
	public class MagmatoAnimator : DizzyActorAnimator
	{
		public GravityActorMovementBehaviour Behaviour;

		public MagmatoController Controller;

		public SkeletonAnimation Body;

		public Vector3 SpawnFxScale = Vector3.one;

		public AnimatorController ExplosionZone;

		public AnimatorController SpitFX;

		[Header("SpawnFX")]
		public Transform SpawnFxPosition;

		private EnemySpawnFx m_spawnFx;

		private const string ANIMATION_NAME_EXPLOSION_03_END = "OK_explosion_03_end";

		public const string OK_run = "OK_run";

		public const string OK_spit = "OK_spit";

		public const string OK_explosion_01_start = "OK_explosion_01_start";

		public const string OK_explosion_02_loop = "OK_explosion_02_loop";

		public const string OK_explosion_03_end = ANIMATION_NAME_EXPLOSION_03_END;

		private const string EVENT_NAME_START_MOVING = "startMoving";

		private const string EVENT_NAME_END_MOVING = "endMoving";

		private const string EVENT_NAME_SPIT = "spit";

		public Magmato Magmato
		{
			get;
			set;
		}

		protected override void initializeVars()
		{
		}

		protected override void Awake()
		{
			base.Awake();
			Skeleton = Body;
			Magmato = Actor as Magmato;
			// Subscribed in Awake and removed only in OnDestroy, so the zone's Disabled event
			// reaches this handler even while this component is disabled.
			ExplosionZone.Disabled += OnExplosionZoneDisabledEventHandler;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Behaviour = null;
			Controller = null;
			Body = null;
			if ((bool)ExplosionZone)
			{
				ExplosionZone.Disabled -= OnExplosionZoneDisabledEventHandler;
			}
			ExplosionZone = null;
			SpitFX = null;
			SpawnFxPosition = null;
			m_spawnFx = null;
			Magmato = null;
		}

		public override void LateRun()
		{
			base.LateRun();
			// Idle is skipped during despawn, dizziness and airtime, for any nonzero horizontal
			// velocity, during a run or an explosion charge or invoke, and while STATIC is
			// current.
			if (!MovableActor.IsDespawning && !MovableActor.IsDizzy && MovableActor.IsGrounded && Behaviour.LocalVelocity.x == 0f && !Controller.IsRunning && !Controller.IsChargingExplosion && !Controller.IsInvokingExplosyn && (CurrentTrackEntry == null || CurrentTrackEntry.Animation.Name != STATIC))
			{
				PlayAnimation(IdleAnimation, true, 0f, 0f);
			}
		}

		protected override void startSpawnImpl(SpawnStartEvent e)
		{
			base.startSpawnImpl(e);
			if (e.SpawnID == SPAWN_ID_INVOKED)
			{
				// Hides the body until the spawn effect's DisplayBody event shows it again and
				// ends the spawn.
				Skeleton.GetComponent<MeshRenderer>().enabled = false;
				m_spawnFx = EnemySpawnFxManager.Singleton.Display(SpawnFxPosition.position, SpawnFxScale, Actor);
				m_spawnFx.DisplayBody += onSpawnFxDisplayBodyEventHandler;
				m_spawnFx.gameObject.SetActive(true);
			}
		}

		private void onSpawnFxDisplayBodyEventHandler(object sender, System.EventArgs e)
		{
			m_spawnFx.DisplayBody -= onSpawnFxDisplayBodyEventHandler;
			m_spawnFx = null;
			Skeleton.GetComponent<MeshRenderer>().enabled = true;
			Actor.EndSpawn();
		}

		protected override void despawnStartImpl(DespawnStartEvent e)
		{
			if (e.DespawnID.Equals(DESPAWN_ID_DEATH))
			{
				base.BlockingAnimationCount++;
				// After an explosion, death uses the explosion end clip.
				// onAnimationEndEventHandler does not react to that clip, so ending this despawn
				// is left to ExplosionZone's Disabled event.
				if (Controller.HasExploded)
				{
					PlayAnimation(ANIMATION_NAME_EXPLOSION_03_END, false, 0f, 0f);
				}
				else
				{
					PlayAnimation(DEATH, false, 0f, 0f);
				}
			}
		}

		private void OnExplosionZoneDisabledEventHandler(object sender, System.EventArgs e)
		{
			Actor.EndDespawn();
		}

		protected override void onAnimationEndEventHandler(TrackEntry trackEntry)
		{
			base.onAnimationEndEventHandler(trackEntry);
			string name = trackEntry.Animation.Name;
			if (name == DEATH)
			{
				Actor.EndDespawn();
			}
		}

		protected override void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
		{
			base.onAnimationEvent(trackEntry, e);
			// Events are matched by name; any other name gets only the base handling.
			if (e.Data.Name == EVENT_NAME_START_MOVING)
			{
				MovableActor.StartMovement();
			}
			else if (e.Data.Name == EVENT_NAME_END_MOVING)
			{
				MovableActor.EndMovement();
			}
			else if (e.Data.Name == EVENT_NAME_SPIT)
			{
				SpitFX.gameObject.SetActive(true);
			}
		}
	}
}
