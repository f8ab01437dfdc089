using UnityEngine;
using UnityEngine.UI;

namespace Pankapu {
	/// <summary>
	/// Shows a mini hint (its visual and description) until a key is pressed, then sends HintMiniClosed.
	/// </summary>
	public class HintMini : MonoBehaviour {

		#region Fields

		// Inspector

		public GameObject Container;
		public Image Image;
		public Text Text;

		// Privates

		private bool m_in;

		#endregion // Fields

		#region Methods

		void OnEnable() {
			EventDispatcher.Singleton.addEventHandler(EEventType.HintMiniOpen, EventDispatcher.EPriority.Indicator, OnHintMiniOpenEventHandler);
		}

		void OnDisable() {
			EventDispatcher.Singleton.removeEventHandler(EEventType.HintMiniOpen, EventDispatcher.EPriority.Indicator, OnHintMiniOpenEventHandler);
		}

		void Update() {
			// Input counts only from the frame after the hint opened, so the key press that
			// opened it cannot close it at once.
			if (m_in && Input.anyKeyDown) {
				Container.SetActive(false);
				new HintMiniClosedAction().Start();
			}
			m_in = Container.activeSelf;
		}

		void OnHintMiniOpenEventHandler(PankapuEventArgs args) {
			HintMiniOpenEvent evt = args.Event as HintMiniOpenEvent;
			m_in = false;
			Container.SetActive(true);
			Image.sprite = evt.Hint.Visual;
			Text.text = evt.Hint.LocalizedDescription;
		}

		#endregion // Methods

	}

}
