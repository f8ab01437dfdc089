using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
	/// <summary>
	/// A short text shown over the game (a time or life change), coloured by its kind. It rises
	/// and fades for Duration seconds, then deactivates, which gives it back to its manager's pool.
	/// </summary>
	public class TextOverlay : GameElement
	{
		#region Inner Types

		public enum EType
		{
			PlayerLoseLife,
			PlayerWinLife,
		}

		#endregion

		#region Inspector fields

		public Text Label;
		public Color LoseLifeColor = Color.red;
		public Color WinLifeColor = Color.green;
		public float Duration = 1f;
		public float RiseSpeed = 1f;

		#endregion

		private float m_timer;
		private Color m_color;

		public void Show(EType type, string text, Vector3 position)
		{
			m_timer = 0f;
			m_color = type == EType.PlayerLoseLife ? LoseLifeColor : WinLifeColor;
			Label.text = text;
			Label.color = m_color;
			CacheTransform();
			Position = position;
			gameObject.SetActive(true);
		}

		public override void Run()
		{
			base.Run();

			m_timer += Time.deltaTime;
			Position += Vector3.up * RiseSpeed * Time.deltaTime;
			Label.color = new Color(m_color.r, m_color.g, m_color.b, m_color.a * Mathf.Clamp01(1f - m_timer / Duration));

			if (m_timer >= Duration)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
