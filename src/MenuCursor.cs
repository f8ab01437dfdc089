/*
 * Positions a single on-screen cursor over the element that currently has input. Focused elements
 * are added in the order they gain focus and removed as they lose it, and the last one added wins;
 * for a container, the cursor goes to its selected child instead. Each change calls
 * UpdatePosition, which either snaps the cursor or starts a short slide that Update plays over
 * m_moveTime seconds.
 */
using System.Collections.Generic;
using Pankapu.Helper;
using UnityEngine;

namespace Pankapu
{
    public class MenuCursor : MonoBehaviour
    {
        protected static MenuCursor s_singleton;
        public static MenuCursor Singleton
        {
            get
            {
                // Found lazily by a scene search on first access, then cached.
                if (s_singleton == null)
                    s_singleton = GameObject.FindObjectOfType<MenuCursor>();

                return s_singleton;
            }
        }

        public bool Visible
        {
            get { return m_visible; }
            set
            {
                m_visible = value;
                UpdatePosition();
            }
        }

        #region States
        private bool m_timerEnabled;
        private float m_timerProgress;
        private Vector3 m_startPosition;
        private Vector3 m_positionModifier;
        private int m_invisibleOnFrame = -1;
        private int m_visibleOnFrame = -1;
        private bool m_visible = true;
        private List<MenuElement> m_focusedElements = new List<MenuElement>();
        #endregion
        public void AddFocusedElement(MenuElement element)
        {
            m_focusedElements.Add(element);
            UpdatePosition();
        }

        public void RemoveFocusedElement(MenuElement element)
        {
            m_focusedElements.Remove(element);
            UpdatePosition();
        }

        public void UpdatePosition()
        {
            if (m_focusedElements.Count > 0)
            {
                // The last element added is the innermost focused one; a container with a
                // selection hands the cursor on to that child.
                MenuElement element = m_focusedElements[m_focusedElements.Count - 1];
                if (element.Type == MenuElement.EType.MenuContainer)
                {
                    MenuContainer tempContainer = element as MenuContainer;
                    if (tempContainer.SelectedChild)
                        element = tempContainer.SelectedChild;
                }
                if (element.CursorInfo.DisplayCursor)
                {
                    // An explicit CursorPosition transform takes precedence over the element's
                    // position plus CursorOffset.
                    Vector3 newPosition = element.CursorInfo.CursorPosition
                   ? element.CursorInfo.CursorPosition.position
                   : element.transform.position + element.CursorInfo.CursorOffset;

                    // The cursor snaps instead of sliding when it is hidden, has never been
                    // hidden, has been inactive since an earlier frame, or was shown this frame.
                    // An inactive GameObject gets no Update calls, so a slide could not play
                    // there. Otherwise a slide starts from the current position.
                    if (!Visible
                        || m_invisibleOnFrame == -1
                        || (!gameObject.activeSelf && m_invisibleOnFrame != Time.frameCount)
                        || (gameObject.activeSelf && m_visibleOnFrame == Time.frameCount))
                    {
                        transform.position = newPosition;
                        m_timerEnabled = false;
                    }
                    else
                    {
                        m_startPosition = transform.position;
                        m_positionModifier = newPosition - m_startPosition;
                        m_timerEnabled = true;
                        m_timerProgress = 0;
                    }
                }
            }

            // The frames of showing and hiding are recorded for the snap test above.
            if (Visible)
            {
                if (!gameObject.activeSelf)
                {
                    gameObject.SetActive(true);

                    m_visibleOnFrame = Time.frameCount;
                }
            }
            else if(gameObject.activeSelf)
            {
                m_invisibleOnFrame = Time.frameCount;
                gameObject.SetActive(false);
            }
        }

        private const float m_moveTime = 0.1f;

        void Update()
        {
            if (m_timerEnabled)
            {
                m_timerProgress += Time.deltaTime;
                // The position moves along the stored offset by the factor Math.Linear gives for
                // the elapsed time; the slide ends once m_moveTime has passed.
                float progressValue = Math.Linear(m_timerProgress, 0, 1, m_moveTime, true);
                transform.position = m_startPosition + (m_positionModifier * progressValue);
                if (m_timerProgress > m_moveTime)
                {
                    m_timerEnabled = false;
                }
            }
        }
    }
}
