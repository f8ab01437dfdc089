/*
 * Base behaviour for every menu entry: focus, selection and the cancel button. Setting HasFocus
 * registers or removes the element on the MenuCursor, then runs the gotFocusImpl/lostFocusImpl
 * hook and raises GotFocus/LostFocus, in that order. In Update, a cancel press drops the element's
 * own focus unless its cancel-disable count is above zero.
 */
using UnityEngine;

namespace Pankapu
{
    public class MenuElement : MonoBehaviour
    {
        public enum EType
        {
            Undefined,
            MenuContainer
        }
        
        [System.Serializable]
        public class CursorInfoData
        {
            public Transform CursorPosition;
            public bool DisplayCursor = true;
            public Vector3 CursorOffset = Vector3.zero;
        }

        #region Values
        private int m_disableCancelButtonCount;
        private int m_hasFocusAtFrame;
        private bool m_hasFocus;
        private bool m_isSelected;

       
        /// <summary>
        /// Static, so shared by all elements. It holds the frame in which a cancel press already
        /// closed one element, so the same press cannot close another element that frame.
        /// </summary>
        private static int m_cancelFrame;

        public CursorInfoData CursorInfo;
        #endregion Values

        private System.EventArgs m_eventArgs = new System.EventArgs();

        #region Properties
        /// <summary>
        /// Gets the type of the menu element.
        /// </summary>
        public virtual EType Type { get { return EType.Undefined; } }


        /// <summary>
        /// Defines wether we want to disable the cancel button or not.
        /// </summary>
        public int DisableCancelButtonCount
        {
            get { return m_disableCancelButtonCount; }
            set { m_disableCancelButtonCount = value; }
        }

        /// <summary>
        /// Returns true if the comptor is over to 0.
        /// </summary>
        public bool CancelButtonIsDisabled { get { return DisableCancelButtonCount > 0; } }

        /// <summary>
        /// Gets if the element can get focus.
        /// </summary>
        public virtual bool CanGetFocus { get { return false; } }
        
        /// <summary>
        /// True if just got focus this frame.
        /// </summary>
        public bool JustGotFocus { get { return m_hasFocusAtFrame == Time.frameCount; } }

        /// <summary>
        /// Gets or sets if the menu element has focus.
        /// </summary>
        public bool HasFocus
        {
            get { return m_hasFocus; }
            set
            {
                // Elements that cannot get focus ignore being focused; clearing focus is always
                // accepted.
                if (value && !CanGetFocus)
                    return;

                bool valueChanged = m_hasFocus != value;
                m_hasFocus = value;
                if (valueChanged)
                {
                    if (value)
                    {
                        // Stamps the frame so that JustGotFocus keeps this element, and
                        // containers, from acting on input in the frame it was focused.
                        m_hasFocusAtFrame = Time.frameCount;
                        // Cursor registration comes before gotFocusImpl, so a container choosing
                        // its default child there is already on the cursor's list.
                        MenuCursor.Singleton.AddFocusedElement(this);
                        gotFocusImpl();
                        if (GotFocus != null)
                            GotFocus(this, m_eventArgs);
                    }
                    else
                    {
                        MenuCursor.Singleton.RemoveFocusedElement(this);
                        lostFocusImpl();
                        if (LostFocus != null)
                            LostFocus(this, m_eventArgs);
                    }
                }
            }
        }

        protected virtual void gotFocusImpl() { }

        protected virtual void lostFocusImpl() { }

        public event System.EventHandler GotFocus;
        public event System.EventHandler LostFocus;

        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                // IsSelectedChanged runs only on an actual change.
                bool valueChanged = m_isSelected != value;

                m_isSelected = value;

                if (valueChanged)
                {
                    IsSelectedChanged();
                }
            }
        }

        protected virtual void IsSelectedChanged()
        {
        }
        #endregion Properties

        protected virtual void Update()
        {
            if (!CancelButtonIsDisabled
                && HasFocus
                && !JustGotFocus
                && PlayerPreferences.InterfaceInput.Cancel.WasPressed
                && m_cancelFrame != Time.frameCount)
            {
                HasFocus = false;
                // The frame is recorded only if HasFocus is still false after the LostFocus
                // handlers have run.
                if(!HasFocus)
                    m_cancelFrame = Time.frameCount;
            }
        }
    }
}
