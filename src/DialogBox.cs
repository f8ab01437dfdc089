using UnityEngine;
using UnityEngine.UI;

namespace Pankapu {
	/// <summary>
	/// Shows a dialog of the level's dialog asset one step at a time while the game is paused: the step's text and
	/// its speaking character. A key shows the next step; after the last one a DialogCloseAction closes the box, the
	/// pause ends and DialogClosed is sent.
	/// </summary>
	public class DialogBox : MonoBehaviour {

		#region Fields

		// Inspector

		public GameObject Container;
		public Image Portrait;
		public Text Name;
		public Text Text;

		// Privates

		private PauseAction m_pauseAction;
		private DialogData m_dialog;
		private int m_step;
		private bool m_in;

		#endregion // Fields

		#region Methods

		void OnEnable() {
			EventDispatcher.Singleton.addEventHandler(EEventType.DialogOpen, EventDispatcher.EPriority.Indicator, OnDialogOpenEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.DialogClose, EventDispatcher.EPriority.Indicator, OnDialogCloseEventHandler);
		}

		void OnDisable() {
			EventDispatcher.Singleton.removeEventHandler(EEventType.DialogOpen, EventDispatcher.EPriority.Indicator, OnDialogOpenEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.DialogClose, EventDispatcher.EPriority.Indicator, OnDialogCloseEventHandler);
		}

		void Update() {
			// Input counts only from the frame after the box opened, so the key press that opened
			// the dialog cannot skip its first step.
			if (m_in && Input.anyKeyDown) {
				if (m_step + 1 < m_dialog.Length) {
					displayStep(m_dialog[++m_step]);
				} else {
					new DialogCloseAction().Start();
				}
			}
			m_in = Container.activeSelf;
		}

		void OnDialogOpenEventHandler(PankapuEventArgs args) {
			DialogOpenEvent evt = args.Event as DialogOpenEvent;
			m_dialog = DataLoader.Singleton.DialogAsset[evt.DialogID];
			m_step = 0;
			m_in = false;
			Container.SetActive(true);
			displayStep(m_dialog[0]);

			if (m_pauseAction == null) {
				m_pauseAction = new PauseAction();
				m_pauseAction.PauseType = EPauseType.Dialog;
			}
			m_pauseAction.Start();
		}

		void OnDialogCloseEventHandler(PankapuEventArgs args) {
			Container.SetActive(false);
			// The pause ends before DialogClosed, so a dialog opened by a listener pauses again.
			m_pauseAction.Stop();
			DialogClosedAction action = new DialogClosedAction();
			action.DialogID = m_dialog.DialogID;
			action.Start();
		}

		private void displayStep(DialogStepData step) {
			DialogCharacterData speaker = step.LeftCharacterIsSpeaking ? step.LeftCharacter : step.RightCharacter;
			Portrait.sprite = speaker.Sprite;
			Name.color = speaker.Color;
			Name.text = LocalizationManager.Singleton[speaker.TranslationKey];
			Text.text = LocalizationManager.Singleton[step.DialogTranslationKey];

			// A step naming a music event changes the music as the game's other music changes do.
			if (step.Event != string.Empty) {
				SetMusicAction music = ActionPool<SetMusicAction>.GetAction();
				music.FmodEvent = step.Event;
				music.Start();
			}
			// Then each of its music parameters is set on the music, as a cutscene's SetMusicParameters does.
			for (int i = 0; i < step.MusicParameters.Count; i++) {
				MusicPlayer.Singleton.SetParameter(step.MusicParameters[i].Name, step.MusicParameters[i].Value);
			}
		}

		#endregion // Methods

	}

}
