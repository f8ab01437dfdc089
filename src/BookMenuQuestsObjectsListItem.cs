/*
 * List item showing a key object's book-menu sprite, tinted by selection and made fully
 * transparent while not Visible. Every path that changes data, visibility or selection ends in
 * updateDisplayColor, so the tint stays consistent.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    public class BookMenuQuestsObjectsListItem : BookMenuBaseItem<KeyObjectData>
    {
        public Image Display;

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Display = null;
        }

        protected override void fillWithData()
        {
            Display.sprite = Data.BookMenuVisual;
            updateDisplayColor();
        }

        protected override void updateVisibleState()
        {
            base.updateVisibleState();
            updateDisplayColor();
        }

        protected override void IsSelectedChanged()
        {
            base.IsSelectedChanged();
            updateDisplayColor();
        }

        private void updateDisplayColor()
        {
            if (Visible)
            {
                Display.color = IsSelected ? SelectedColor : UnselectedColor;
            }
            else
            {
                // Alpha 0 hides the sprite without disabling the Image.
                Display.color = new Color(1f, 1f, 1f, 0f);
            }
        }
    }
}
