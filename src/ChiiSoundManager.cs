/*
 * Plays teleport sounds for one Chii. While enabled, it listens for spawn and despawn start
 * events. When an event targets the assigned Chii with the ID "Teleport", it plays the matching in
 * or out emitter.
 */
using UnityEngine;

namespace Pankapu
{
	public class ChiiSoundManager : MonoBehaviour {

		//INSPECTOR_BEGIN
		//---------------

		public Chii 					Target;

		public FMODUnity.StudioEventEmitter TeleportIn;
		public FMODUnity.StudioEventEmitter TeleportOut;

		//INSPECTOR_END
		//-------------
		void OnEnable()
		{
			EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart,	EventDispatcher.EPriority.Condition, onSpawnStartEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart,	EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
		}
		void OnDisable()
		{
			// Removal uses the same event types, priority and handlers as OnEnable, so a disabled
			// component stops reacting to these events.
			EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart,		EventDispatcher.EPriority.Condition, onSpawnStartEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart,	EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
		}
		void onSpawnStartEventHandler(PankapuEventArgs args)
		{
			SpawnStartEvent ev = args.Event as SpawnStartEvent;
			// The handler receives events for any target, so this comparison limits playback to
			// the assigned Chii.
			if(ev.Target == Target)
			{
				if(ev.SpawnID == "Teleport")
				{
					TeleportIn.Play();
				}
			}
		}
		void onDespawnStartEventHandler(PankapuEventArgs args)
		{
			DespawnStartEvent ev = args.Event as DespawnStartEvent;
			if(ev.Target == Target)
			{
				if(ev.DespawnID == "Teleport")
				{
					TeleportOut.Play();
				}
			}
		}
	}
}
