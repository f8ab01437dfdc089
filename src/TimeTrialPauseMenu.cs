/*
 * Pause menu for time trials. It hides the menu cursor when enabled and shows it when the menu
 * gets focus. Validating Resume, or pressing Pause, stops the shared PauseAction. Validating Retry
 * reloads the level's first part, and any other entry returns to the book menu's map page and
 * switches the time trial off.
 */
using UnityEngine.SceneManagement;

namespace Pankapu {
	public class TimeTrialPauseMenu : AbstractMenu {

		#region Management Methods

		protected override void OnEnable() {
			base.OnEnable();

			MenuCursor.Singleton.Visible = false;
		}

		protected override void gotFocusImpl() {
			base.gotFocusImpl();

			MenuCursor.Singleton.Visible = true;
		}

		#endregion

		#region Input Methods

		protected override void inputImpl() {
			base.inputImpl();

			if (PlayerPreferences.InterfaceInput.Validate.WasPressed) {
				if (SelectedChild.name.Equals("Resume")) {
					PauseAction.Stop();
				} else if (SelectedChild.name.Equals("Retry")) {
					// The scene name comes from the chapter and level, two digits each; chapter 2,
					// level 5 gives "C02_L05_P01".
					Loading.LoadScene("C" + InSceneSingleton<GameManager>.Singleton.Chapter.ToString("00") + "_L" + InSceneSingleton<GameManager>.Singleton.Level.ToString("00") + "_P01", LoadSceneMode.Single);
				} else {
					GameDataManager.Singleton.CurrentData.SetCurrentLevel(InSceneSingleton<GameManager>.Singleton.Chapter, InSceneSingleton<GameManager>.Singleton.Level);

					// The current level is stored and the map page chosen as the default before
					// the book menu loads.
					BookMenu.DefaultPage = BookMenuPage.EIdentifier.Map;
					Loading.LoadScene("BookMenu", LoadSceneMode.Single);

					GameManager.TimeTrialEnabled = false;
				}
			} else if (PlayerPreferences.InterfaceInput.Pause.WasPressed) {
				PauseAction.Stop();
			}
		}

		#endregion

		#region Variables

		/// <summary>
		/// Static and called without a null check, so it must be assigned whenever this menu takes
		/// input.
		/// </summary>
		public static AbstractAction PauseAction;

		#endregion

	}
}
