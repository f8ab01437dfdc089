using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Popup of the game scene shown when a mytholith is caught. Initialize finds the scene's
	/// instance and keeps it hidden until it is shown.
	/// </summary>
	public class MytholithPopup : MonoBehaviour
	{
		public static MytholithPopup Instance { get; private set; }

		public static void Initialize()
		{
			Instance = FindObjectOfType<MytholithPopup>();
			if (Instance != null)
			{
				Instance.gameObject.SetActive(false);
			}
		}

		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}
	}
}
