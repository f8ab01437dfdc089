/*
 * Plays the ghost's voice from spawn start until despawn start or disable. On a steal despawn, it
 * also plays the attack sound, left in place at the ghost's position.
 */
using UnityEngine;
using FMODUnity;

namespace Pankapu
{
	public class GhostSoundManager : EnemySoundManager<Ghost> 
	{
		public StudioEventEmitter AttackEmitter;
		public StudioEventEmitter VoiceEmitter;
		
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			AttackEmitter = null;
			VoiceEmitter = null;
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			if (VoiceEmitter)
				VoiceEmitter.Stop();
		}

		protected override void onSpawnStartEventHandler(PankapuEventArgs args)
		{
			base.onSpawnStartEventHandler(args);
			
			// Spawn events are global, so only this ghost's own spawn starts the voice.
			if ((args.Event as SpawnStartEvent).Target == Actor)
				VoiceEmitter.Play();
		}

		protected override void onDespawnStartEventHandler(PankapuEventArgs args)
		{
			base.onDespawnStartEventHandler(args);
			
			DespawnStartEvent despawnStartEvent = args.Event as DespawnStartEvent;
			
			if (despawnStartEvent.Target == Actor)
			{
				if (despawnStartEvent.DespawnID == GhostAnimator.DESPAWN_ID_STEAL)
				{
					AttackEmitter.Play();
					AttackEmitter.transform.position = Actor.Position;
					// Detached while keeping its world position, so the sound stays where the
					// steal happened instead of following its former parent.
					AttackEmitter.transform.SetParent(null, true);
				}

				VoiceEmitter.Stop();
			}
		}
	}
}
