/*
 * Drives the Gangreyn NPC's Spine animation, with idle as its default animation. When a spawn or
 * despawn with the teleport ID starts, it plays a pop or depop clip. When either clip ends, it
 * tells the actor to finish the spawn or despawn.
 */
using UnityEngine;

using Spine;

namespace Pankapu
{
	public class GangreynNPCAnimator : ActorAnimator {

		const string SPAWN_ID_TELEPORT = "Teleport";
		public const string DESPAWN_ID_TELEPORT = "Teleport";

		const string ANIMATION_SPAWN		= "OK_pop";
		const string ANIMATION_DESPAWN		= "OK_depop";

		//INSPECTOR_BEGIN
		//---------------
		//INSPECTOR_END
		//-------------

		//VARS_BEGIN
		//----------
		//----------
		//VARS_END
		//--------

		//VARS_INIT
		//---------
		override protected void initializeVars()
		{
		}
		//-------

		override protected void Awake()
		{
			base.Awake();
			// Only the first skeleton is used, so Skeletons must hold at least one entry by the
			// time Awake runs.
			Skeleton = Skeletons[0];
		}

		override protected  void PlayAppropriateAnimationImpl()
		{
			PlayAnimation(IdleAnimation, false, 0.0f, 0.0f);
		}

		override protected void startSpawnImpl(SpawnStartEvent e)
		{
			base.startSpawnImpl(e);

			if(e.SpawnID == SPAWN_ID_TELEPORT)
			{
				PlayAnimation(ANIMATION_SPAWN, false, 0.0f, 0.0f);
			}
		}
		override protected void despawnStartImpl(DespawnStartEvent e)
		{
			base.despawnStartImpl(e);

			if(e.DespawnID == DESPAWN_ID_TELEPORT)
			{
				PlayAnimation(ANIMATION_DESPAWN, false, 0.0f, 0.0f);
			}
		}
		override protected void onAnimationEndEventHandler(TrackEntry trackEntry)
		{
			base.onAnimationEndEventHandler(trackEntry);

			string animationName = trackEntry.Animation.Name;
			// The end of an animation is what completes the spawn or despawn. When any other clip
			// ends, the actor's state is left alone here.
			if(animationName.Equals(ANIMATION_DESPAWN))
			{
				Actor.EndDespawn();
			}
			else if(animationName.Equals(ANIMATION_SPAWN))
			{
				Actor.EndSpawn();
			}
		}
	}
}
