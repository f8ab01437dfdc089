using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Indicator shown while the game saves, with an optional text.
	/// </summary>
	public class SaveOverlay : MonoBehaviour
	{
		public GameObject Content;
		public UnityEngine.UI.Text Label;

		public bool IsVisible { get; private set; }

		public void Show(string text)
		{
			IsVisible = true;
			if (Label != null && text != null)
			{
				Label.text = text;
			}
			if (Content != null)
			{
				Content.SetActive(true);
			}
		}

		public void Hide()
		{
			IsVisible = false;
			if (Content != null)
			{
				Content.SetActive(false);
			}
		}
	}
}
