/*
 * Shows one of four sprites chosen by the caught lutanite fragment count modulo 4; for example, 6
 * fragments selects Images[2], so Images needs at least four entries.
 */
using UnityEngine;
using UnityEngine.UI;
using Pankapu;

namespace Pankapu
{
	public class BookMenuInventoryLutaniteFragments : MonoBehaviour
	{
		#region Public Attributes

		public Sprite[] Images;
		public Image Display;

		#endregion

		#region Unity

		void Start()
		{
			Display.sprite = Images[GameDataManager.Singleton.CurrentData.GetLutaniteFragmentsCount() % 4];
		}

		#endregion
	}
}
