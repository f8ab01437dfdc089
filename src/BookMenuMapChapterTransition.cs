/*
 * Raises a Switch event to subscribers and can deactivate its own game object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu {
	public class BookMenuMapChapterTransition : MonoBehaviour {

		public event System.EventHandler Switch;

		private void ThrowSwitch() {
			// Skips raising when nothing has subscribed.
			if (Switch != null) {Switch(this, new System.EventArgs());}
		}

		private void Disable() {
			gameObject.SetActive(false);
		}

	}
	
}
