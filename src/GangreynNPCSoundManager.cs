/*
 * Plays a sound when the assigned Gangreyn NPC starts a teleport despawn. It listens for despawn
 * start events only while the component is enabled.
 */
using UnityEngine;

namespace Pankapu
{
	public class GangreynNPCSoundManager : MonoBehaviour {

		//INSPECTOR_BEGIN
		//---------------

		public GangreynNPC Target;
		public FMODUnity.StudioEventEmitter DespawnEmitter;

		//INSPECTOR_END
		//-------------
		void OnDestroy()
		{
			Target = null;
			DespawnEmitter = null;
		}
		void OnEnable()
		{
			EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart,	EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
		}
		void OnDisable()
		{
			EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart,	EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
		}
		
		void onDespawnStartEventHandler(PankapuEventArgs args)
		{
			DespawnStartEvent ev = args.Event as DespawnStartEvent;
			// The ID is checked against the animator's constant, so the sound follows the same ID
			// that starts the depop animation.
			if(ev.Target == Target &&
			   ev.DespawnID.Equals(GangreynNPCAnimator.DESPAWN_ID_TELEPORT))
			{
				DespawnEmitter.Play();
			}
		}
	}
}
