/*
 * Shows the target on spawn. When it despawns dead, its body is hidden and DeathFX plays, and the
 * despawn is finished only when DeathFX reports Disabled.
 */
using System;
using UnityEngine;

namespace Pankapu
{
	public class MudjinShootAnimator : ActorAnimator
	{
		public ParticleSystemController BodyFX;
		public AnimatorController DeathFX;

		protected override void Awake()
		{
			base.Awake();
			Skeleton = Skeletons[0];
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			BodyFX = null;
			DeathFX = null;
		}

		protected override void initializeVars()
		{
		}

		protected override void startSpawnImpl(SpawnStartEvent e)
		{
			base.startSpawnImpl(e);
			Skeleton.GetComponent<Renderer>().enabled = true;
			BodyFX.EnableEmission = true;
		}

		protected override void despawnStartImpl(DespawnStartEvent e)
		{
			base.despawnStartImpl(e);
			
			// A despawn that isn't a death gets none of this and isn't ended from here.
			if (Actor.IsDead)
			{
				Skeleton.GetComponent<Renderer>().enabled = false;
				BodyFX.EnableEmission = false;
				DeathFX.Disabled += onDeathFxDisabledEventHandler;
				DeathFX.gameObject.SetActive(true);
			}
		}

		private void onDeathFxDisabledEventHandler(object sender, EventArgs e)
		{
			// Unsubscribing keeps one handler per death; without it each later death would add
			// another and call EndDespawn repeatedly.
			DeathFX.Disabled -= onDeathFxDisabledEventHandler;
			Actor.EndDespawn();
		}
	}
}
