/*
 * Turns two parameterless methods into events: FadeInEnd raises FadeInFinished, and End first
 * deactivates the object and then raises EndReached. Both reuse one shared EventArgs instance.
 */
using System;
using UnityEngine;

namespace Pankapu {

	public class HintContainer : MonoBehaviour {

		#region Events

		public event EventHandler FadeInFinished;
		public event EventHandler EndReached;

		#endregion // Events

		#region Event Methods

		void FadeInEnd() {
			if (FadeInFinished != null) {
				FadeInFinished(this, m_eventArgs);
			}
		}

		void End() {
			gameObject.SetActive(false);
			if (EndReached != null) {
				EndReached(this, m_eventArgs);
			}
		}

		#endregion // Event Methods

		#region Privates

		private EventArgs m_eventArgs = new EventArgs();

		#endregion // Privates

	}

}
