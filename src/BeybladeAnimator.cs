/*
 * Drives BeybladeAnimator's Spine animations and smoke through spawn, freeze, unfreeze and death.
 * An invoked spawn hides the skeleton mesh until the spawn effect raises DisplayBody, which shows
 * the body again and ends the spawn. Freezing raises BlockingAnimationCount and loops the stun.
 * Unfreezing a living actor plays the one-shot run startup, and PlayingRunStartup stays true until
 * that animation ends, when the count is lowered again. BeybladeController reads PlayingRunStartup
 * to hold the actor still meanwhile, and a death despawn plays the death animation, whose end
 * calls EndDespawn.
 */
using System;
using Spine;
using Spine.Unity.Modules;
using UnityEngine;

namespace Pankapu
{
	public class BeybladeAnimator : GravityActorAnimator
	{
		public static string STUN = "OK_stun";
		public static string RUN_STARTUP = "OK_run_startup";

		public bool PlayingRunStartup { get; private set; }

		public GameObjectGeneratorV2 SmokeGenerator;

		[Header("SpawnFX")]
		public Transform SpawnFxPosition;
		public Vector3 SpawnFxScale = Vector3.one;

		private EnemySpawnFx m_spawnFx;

		protected override void initializeVars()
		{
			base.initializeVars();
			// Cleared so that BeybladeController, which stops movement while this is true, does
			// not begin held still.
			PlayingRunStartup = false;
		}

		protected override void Awake()
		{
			base.Awake();
			// Assigned after base.Awake, so the first entry of Skeletons is the skeleton that the
			// rest of this class drives.
			Skeleton = Skeletons[0];
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			SmokeGenerator = null;
			SpawnFxPosition = null;
			m_spawnFx = null;
		}

		protected override void onAnimationEndEventHandler(TrackEntry trackEntry)
		{
			base.onAnimationEndEventHandler(trackEntry);
			string name = trackEntry.Animation.Name;
			if (name == DEATH)
			{
				Actor.EndDespawn();
			}
			else if (name == RUN_STARTUP)
			{
				// Lowers the count that enableFreezeState raised for the stun; the run startup
				// does not raise it again.
				--BlockingAnimationCount;
				PlayingRunStartup = false;
			}
		}

		protected override void startSpawnImpl(SpawnStartEvent e)
		{
			base.startSpawnImpl(e);
			if (e.SpawnID == SPAWN_ID_INVOKED)
			{
				// The mesh stays hidden until the spawn effect signals DisplayBody.
				Skeleton.GetComponent<MeshRenderer>().enabled = false;
				m_spawnFx = EnemySpawnFxManager.Singleton.Display(SpawnFxPosition.position, SpawnFxScale, Actor);
				// Subscribed before the effect object is activated, so a DisplayBody raised once
				// the effect runs reaches this handler.
				m_spawnFx.DisplayBody += onSpawnFxDisplayBodyEventHandler;
				m_spawnFx.gameObject.SetActive(true);
			}
		}

		protected override void endSpawnImpl(SpawnEndEvent e)
		{
			base.endSpawnImpl(e);
			SmokeGenerator.enabled = true;
		}

		private void onSpawnFxDisplayBodyEventHandler(object sender, EventArgs e)
		{
			// Unsubscribed first, so a later DisplayBody from the same effect object does not call
			// back into this animator.
			m_spawnFx.DisplayBody -= onSpawnFxDisplayBodyEventHandler;
			m_spawnFx = null;
			Skeleton.GetComponent<MeshRenderer>().enabled = true;
			Actor.EndSpawn();
		}

		protected override void despawnStartImpl(DespawnStartEvent e)
		{
			// Smoke stops on every despawn, not only on death.
			SmokeGenerator.enabled = false;
			if (e.DespawnID.Equals(ActorAnimator.DESPAWN_ID_DEATH))
			{
				// Not lowered here, because the end of the death animation ends the despawn
				// instead.
				BlockingAnimationCount++;
				PlayAnimation(DEATH, false, 0f, 0f);
			}
		}

		protected override void enableFreezeState()
		{
			// Raised before the stun loop starts and lowered only when RUN_STARTUP ends.
			++BlockingAnimationCount;
			PlayAnimation(STUN, true, 0, 0);
			SmokeGenerator.enabled = false;
			base.enableFreezeState();
		}

		protected override void disableFreezeState()
		{
			base.disableFreezeState();
			// A dead actor gets no run startup, so its smoke stays off.
			if (!Actor.IsDead)
			{
				PlayingRunStartup = true;
				PlayAnimation(RUN_STARTUP, false);
				SmokeGenerator.enabled = true;
			}
		}
	}
}
