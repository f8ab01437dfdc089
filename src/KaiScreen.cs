/*
 * A menu that opens the selected entry's scene additively, keeping this screen loaded. Validating
 * while nothing is loaded hides this screen's camera and canvas, removes its focus and starts the
 * load. When the Panoply controller reports its end, the scene is unloaded and the screen
 * restored. An empty m_loadedScene means nothing is loaded and blocks a second load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Pankapu {
	public class KaiScreen : AbstractMenu {

		#region Unity Methods

		protected override void Awake() {
			base.Awake();

			PlayerPreferences.Singleton.Load();
			
			// The static event holds this handler beyond the object's lifetime; onEndReached
			// removes it once the object is destroyed.
			Opertoon.Panoply.PanoplyController.EndReached += onEndReached;

			Enabled = true;
		}
		
		#endregion // Unity Methods

		#region Input Methods

		protected override void inputImpl() {
			base.inputImpl();

			if (m_loadedScene == string.Empty && PlayerPreferences.InterfaceInput.Validate.WasPressed) {
				// The scene to load is named after the selected child GameObject.
				m_loadedScene = SelectedChild.name;
				HasFocus = false;

				Camera.SetActive(false);
				Canvas.enabled = false;

				Loading.LoadScene(m_loadedScene, LoadSceneMode.Additive, false, true);
			}
		}
		
		#endregion // Input Methods

		#region Event Methods

		void onEndReached(object sender, System.EventArgs e) {
			// Unity's equality reports a destroyed object as null, so a handler still attached
			// after destruction unsubscribes itself and does nothing else.
			if (this == null) {
				Opertoon.Panoply.PanoplyController.EndReached -= onEndReached;
				return;
			}

			SceneManager.UnloadSceneAsync(m_loadedScene);
			m_loadedScene = string.Empty;

			Camera.SetActive(true);
			Canvas.enabled = true;

			HasFocus = true;
		}

		#endregion // Event Methods

		#region Variables

		public static bool Enabled = false;

		public Canvas Canvas;
		public GameObject Camera;

		private string m_loadedScene = string.Empty;
		
		#endregion // Variables
		
	}
}
