/*
 * Holds the four FMOD emitters for interface sounds behind a static accessor. The accessor loads
 * the component from the Resources asset named InterfaceSoundManager on first use, or again after
 * the cached one is destroyed. OnDestroy clears the static reference only when it points to this
 * instance.
 */
using UnityEngine;


using Pankapu;

namespace Pankapu {
	public class InterfaceSoundManager : MonoBehaviour {
		#region FMOD

		public FMODUnity.StudioEventEmitter NavigationEmitter;
		public FMODUnity.StudioEventEmitter ValidationEmitter;
		public FMODUnity.StudioEventEmitter ReturnEmitter;
		public FMODUnity.StudioEventEmitter BookPageEmitter;

		#endregion // FMOD

		#region Singleton

		public static InterfaceSoundManager Singleton {
			get {
				if (s_singleton == null) {
					s_singleton = Resources.Load<InterfaceSoundManager>("InterfaceSoundManager");
				}
				return s_singleton;
			}
		}

		void OnDestroy() {
			if (s_singleton == this) {
				s_singleton = null;
			}

			NavigationEmitter = null;
			ValidationEmitter = null;
			ReturnEmitter = null;
			BookPageEmitter = null;
		}

		#endregion // Singleton

		#region Privates

		private static InterfaceSoundManager s_singleton;

		#endregion // Privates
	}
}
