/*
 * Base menu button that turns pointer callbacks into MouseOver and MouseClick events. It also
 * keeps a selection flag whose setter calls the subclass hook IsSelectedChanged only when the
 * value flips. Index is a plain slot for the button's position, which AbstractMenuDeprecated fills
 * in Start.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    public abstract class AbstractMenuButton : MonoBehaviour
    {
        public event EventHandler MouseOver;
        public event EventHandler MouseClick;

        public int Index
        {
            get;
            set;
        }

        public bool IsSelected
        {
            get
            {
                return m_isSelected;
            }
            set
            {
                // Comparing before assigning means setting true twice in a row runs the hook once.
                bool changed = m_isSelected != value;
                m_isSelected = value;

                if (changed)
                {
                    IsSelectedChanged();
                }
            }
        }

        private bool m_isSelected = false;

        protected abstract void IsSelectedChanged();

        private EventArgs m_eventArgs = new EventArgs();

        public void PointerEnter()
        {
            if (MouseOver != null)
            {
                MouseOver(this, m_eventArgs);
            }
        }

        public void PointerClick()
        {
            if (MouseClick != null)
            {
                MouseClick(this, m_eventArgs);
            }
        }
    }
}
