/*
 * Objective marker whose sprite reflects two flags, selection and completion, picking one of four
 * sprites. The IsComplete setter and the selection hook both recompute the sprite, and Awake sets
 * the initial one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
	public class BookMenuQuestsObjectiveItem : MenuElement
	{
		public Image Image;
		public Sprite SelectedSprite;
		public Sprite UnselectedSprite;
		public Sprite SelectedCompleteSprite;
		public Sprite UnselectedCompleteSprite;

		public bool IsComplete
		{
			get
			{
				return m_isComplete;
			}
			set
			{
				m_isComplete = value;
				updateSelected ();
			}
		}
		private bool m_isComplete;

		private void Awake ()
		{
			updateSelected ();
		}

		protected override void IsSelectedChanged ()
		{
			base.IsSelectedChanged ();
			updateSelected ();
		}

		private void updateSelected ()
		{
			// Selected and complete gives SelectedCompleteSprite; unselected and incomplete gives
			// UnselectedSprite.
			Image.sprite = IsSelected ? IsComplete ? SelectedCompleteSprite : SelectedSprite : IsComplete ? UnselectedCompleteSprite : UnselectedSprite;
		}
	}
}
