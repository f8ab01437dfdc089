/*
 * Shows a content grid larger than the fixed child grid by scrolling a window over it. ScrollValue
 * is the content cell shown in the top-left child, and every change to it re-activates the
 * children and fills each one through the abstract populateChild. Selection is tracked in content
 * coordinates (m_selectedContentX/Y), and the navigation overrides move within the content array
 * rather than the child array. SelectContent then scrolls just enough to keep that cell visible
 * and maps it back to the child that displays it. Scrollbars, when assigned, are sized from the
 * content and child grids and follow ScrollValue.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    public abstract class MenuContainerScrollable<T> : MenuContainer
        where T : class
    {
        /// <summary>
        /// When true, children over empty or out-of-range cells stay active and are populated with
        /// null; otherwise they are deactivated.
        /// </summary>
        public bool DisplayEmptyChild;
        public Scrollbar VerticalScrollbar;
        public Scrollbar HorizontalScrollbar;
        /// <summary>
        /// Indexed [column, row]. ScrollValue, navigation and SelectContent all read its
        /// dimensions, so it must be assigned before those run.
        /// </summary>
        private T[,] m_content;
        /// <summary>
        /// The selected content X in m_content array.
        /// </summary>
        private int m_selectedContentX;
        /// <summary>
        /// The selected content Y in m_content array.
        /// </summary>
        private int m_selectedContentY;

        /// <summary>
        /// Gets the content
        /// </summary>
        public T[,] Content
        {
            get { return m_content; } set
            {
                m_content = value;
                // updateScrollDisplay runs first because the ScrollValue setter divides by the
                // scrollbars' numberOfSteps. Resetting ScrollValue then repopulates every child
                // for the new content.
                updateScrollDisplay();
                ScrollValue = Vector2.zero;
                // With DefaultContent cleared, the next default selection falls back to the first
                // non-null cell.
                DefaultContent = null;

                if (SelectedChild)
                {
                    int contentXSize = Content.GetLength(0);
                    int contentYSize = Content.GetLength(1);
                    // The selection is only moved to the last non-null content, scanning x then y
                    // from the end, when the selected child index is at or beyond the new content's
                    // cell count.
                    if (SelectedChildIndex >= (contentXSize * contentYSize))
                    {
                        // With 3×3 content the cells are tried (2,2), (2,1), (2,0), (1,2) and so
                        // on; if all are null the selection is cleared.
                        for (int x = contentXSize - 1; x >= 0; x--)
                        {
                            for (int y = contentYSize - 1; y >= 0; y--)
                            {
                                T content = Content[x, y];
                                if (content != null)
                                {
                                    SelectContent(content, true);
                                    return;
                                }
                            }
                        }
                        SelectContent(null, true);
                    }
                }
            }
        }

        /// <summary>
        /// Populates the content.
        /// </summary>
        /// <param name="data"></param>
        public void PopulateContent(T[] data)
        {
            // Lays a flat list out row by row, with as many columns as the child grid has, or
            // fewer for short lists. For example, 7 items and Cols 3 give a 3×3 array: item 4
            // lands at column 1, row 1, and cells (1,2) and (2,2) stay null. An empty array gives
            // 0×0 content.
            int colSize = Mathf.Min(data.Length, Childs.Cols);
            int rowSize = colSize == 0 ? 0 : Mathf.CeilToInt((float)data.Length / (float)colSize);
            T[,] newContent = new T[colSize, rowSize];

            for (int i = 0; i < data.Length; i++)
            {
                int col = i % colSize;
                int row = i / colSize;
                newContent[col, row] = data[i];
            }

            Content = newContent;
        }

        /// <summary>
        /// The default content to select.
        /// </summary>
        public T DefaultContent { get; set; }

        /// <summary>
        /// The selected content.
        /// </summary>
        public T SelectedContent { get; protected set; }
        public event System.EventHandler SelectedContentChanged;

        /// <summary>
        /// Gets the current scroll value.
        /// </summary>
        public Vector2 ScrollValue
        {
            get { return m_scrollValue; }
            set
            {
                m_scrollValue = value;
                // Maps the scroll offset to the scrollbar's 0–1 range. With numberOfSteps 7, a row
                // offset of 3 gives 0.5; with one step or fewer the bar is set to 1.
                if (VerticalScrollbar)
                    VerticalScrollbar.value = VerticalScrollbar.numberOfSteps > 1 ?
                        m_scrollValue.y / (VerticalScrollbar.numberOfSteps - 1) : 1;

                if (HorizontalScrollbar)
                    HorizontalScrollbar.value = HorizontalScrollbar.numberOfSteps > 1 ?
                        m_scrollValue.x / (HorizontalScrollbar.numberOfSteps - 1) : 1;

                // Each child at grid position (colIndex, rowIndex) shows content cell (scroll x +
                // col, scroll y + row), with ScrollValue truncated to whole cells. Cells past the
                // content edge count as empty.
                for (int i = 0; i < Childs.Items.Length; i++)
                {
                    int rowIndex = i / Childs.Cols;
                    int colIndex = i % Childs.Cols;
                    int contentX = (int)m_scrollValue.x + colIndex;
                    int contentY = (int)m_scrollValue.y + rowIndex;
                    MenuElement child = Childs[i];
                    T content = null;
                    if (contentX < Content.GetLength(0) && contentY < Content.GetLength(1))
                        content = Content[contentX, contentY];
                    if (DisplayEmptyChild || content != null)
                    {
                        child.gameObject.SetActive(true);
                        populateChild(child, content, i, contentX, contentY);
                    }
                    else
                        child.gameObject.SetActive(false);
                }
            }
        }
        private Vector2 m_scrollValue;

        protected override void lostFocusImpl()
        {
            base.lostFocusImpl();

            // Runs after the base has unfocused and cleared the child selection. The selected
            // content is kept as DefaultContent and then cleared, which also resets the scroll to
            // zero.
            if (SelectedContent != null)
            {
                DefaultContent = SelectedContent;
                SelectContent(null, true);
            }
        }

        /// <summary>
        /// Fills one child for its content cell; data is null only when DisplayEmptyChild keeps an
        /// empty child visible.
        /// </summary>
        protected abstract void populateChild(MenuElement child, T data, int childIndex, int contentIndexX, int contentIndexY);

        protected override void selectDefaultElement()
        {
            // Replaces the base, child-based choice. DefaultContent is located by searching;
            // otherwise the first non-null cell is taken, scanning column 0 top to bottom, then
            // column 1, and so on. The indexes are set here so SelectContent can skip its search.
            // Unlike the base, a single item is not auto-focused.
            if (DefaultContent != null)
                SelectContent(DefaultContent, true);
            else
            {
                for (int xIndex = 0; xIndex < Content.GetLength(0); xIndex++)
                {
                    for (int yIndex = 0; yIndex < Content.GetLength(1); yIndex++)
                    {
                        T content = Content[xIndex, yIndex];
                        if (content != null)
                        {
                            m_selectedContentX = xIndex;
                            m_selectedContentY = yIndex;
                            SelectContent(content, false);
                            return;
                        }
                    }
                }
                SelectContent(null, true);
            }
        }

        /// <summary>
        /// Selects the bottom element.
        /// </summary>
        protected override void SelectElementAtBottom()
        {
            // Moves one row down in the content; if that row is shorter, the column steps left
            // until a non-null cell is found. With 7 items in 3 columns and the selection at
            // (2,1): (2,2) is null, (1,2) is null, and (0,2) holds item 6, so it is selected.
            if (m_selectedContentY < Content.GetLength(1) - 1)
            {
                T content = Content[m_selectedContentX, m_selectedContentY + 1];
                int xNewIndex = 0;
                while (content == null && m_selectedContentX + xNewIndex > 0)
                {
                    xNewIndex--;
                    content = Content[m_selectedContentX + xNewIndex, m_selectedContentY + 1];
                }

                if (content != null)
                {
                    m_selectedContentX += xNewIndex;
                    m_selectedContentY += 1;
                    SelectContent(content, false);
                    InterfaceSoundManager.Singleton.NavigationEmitter.Play();
                }
            }
        }
        /// <summary>
        /// Selects the top element.
        /// </summary>
        protected override void SelectElementAtTop()
        {
            // Same leftward fallback as moving down, used when the cell in the row above is null.
            if (m_selectedContentY > 0)
            {
                T content = Content[m_selectedContentX, m_selectedContentY - 1];
                int xNewIndex = 0;
                while (content == null && m_selectedContentX + xNewIndex > 0)
                {
                    xNewIndex--;
                    content = Content[m_selectedContentX + xNewIndex, m_selectedContentY - 1];
                }

                if (content != null)
                {
                    m_selectedContentX += xNewIndex;
                    m_selectedContentY -= 1;
                    SelectContent(content, false);
                    InterfaceSoundManager.Singleton.NavigationEmitter.Play();
                }
            }
        }
        /// <summary>
        /// Selects the left element.
        /// </summary>
        protected override void SelectElementAtLeft()
        {
            // Horizontal moves only step to an adjacent non-null cell, with no wrapping or
            // skipping over gaps. The pre-decrement updates the stored column before the cell is
            // read.
            if (m_selectedContentX > 0 && Content[m_selectedContentX - 1, m_selectedContentY] != null)
            {
                SelectContent(Content[--m_selectedContentX, m_selectedContentY], false);
                InterfaceSoundManager.Singleton.NavigationEmitter.Play();
            }
        }

        /// <summary>
        /// Selects the right element.
        /// </summary>
        protected override void SelectElementAtRight()
        {
            // Mirror of the left move, bounded by the content's column count.
            if (m_selectedContentX < Content.GetLength(0) - 1 && Content[m_selectedContentX + 1, m_selectedContentY] != null)
            {
                SelectContent(Content[++m_selectedContentX, m_selectedContentY], false);
                InterfaceSoundManager.Singleton.NavigationEmitter.Play();
            }
        }

        /// <summary>
        /// Selects a new content.
        /// </summary>
        /// <param name="content"></param>
        public virtual void SelectContent(T content, bool computeIndex = true)
        {
            #region Find indexes
            // With computeIndex the content is located by reference, since the class constraint
            // makes == a reference comparison here; if it is not found, the previous indexes are
            // kept. Setting xIndex to the column count ends the outer loop after the inner break.
            if (computeIndex && content != null)
            {
                for (int xIndex = 0; xIndex < Content.GetLength(0); xIndex++)
                {
                    for (int yIndex = 0; yIndex < Content.GetLength(1); yIndex++)
                    {
                        if (content == Content[xIndex, yIndex])
                        {
                            m_selectedContentX = xIndex;
                            m_selectedContentY = yIndex;
                            xIndex = Content.GetLength(0);
                            break;
                        }
                    }
                }
            }
            #endregion

            bool contentChanged = SelectedContent != content;
            SelectedContent = content;

            if (content != null)
            {
                #region Scroll vertically
                // Scrolls by the smallest amount that brings the selected row into view. With 4
                // child rows at scroll 0, selecting row 5 sets scroll y to 0 + (5 − 3) = 2,
                // showing rows 2–5 with the selection at the bottom. Selecting a row above the
                // window sets scroll y to that row.
                if (m_selectedContentY >= ScrollValue.y + Childs.Rows)
                {
                    ScrollValue = new Vector2(ScrollValue.x, ScrollValue.y + (m_selectedContentY - (ScrollValue.y + Childs.Rows - 1)));
                }
                else if (m_selectedContentY < ScrollValue.y)
                {
                    ScrollValue = new Vector2(ScrollValue.x, ScrollValue.y - (ScrollValue.y - m_selectedContentY));
                }
                #endregion
                #region Scroll horizontally
                if (m_selectedContentX >= ScrollValue.x + Childs.Cols)
                {
                    ScrollValue = new Vector2(ScrollValue.x + (m_selectedContentX - (ScrollValue.x + Childs.Cols - 1)), ScrollValue.y);
                }
                else if (m_selectedContentX < ScrollValue.x)
                {
                    ScrollValue = new Vector2(ScrollValue.x - (ScrollValue.x - m_selectedContentX), ScrollValue.y);
                }
                #endregion
                // Converts the content cell to the child grid's row-major index; after the
                // scrolling above, the cell lies inside the window.
                int yOnScreen = m_selectedContentY - (int)ScrollValue.y;
                int xOnScreen = m_selectedContentX - (int)ScrollValue.x;
                int position = yOnScreen * Childs.Cols + xOnScreen;
                SelectedChild = Childs.Items[position];
            }
            else
            {
                // Clearing the selection also resets the scroll to the top-left.
                ScrollValue = Vector2.zero;
                SelectedChild = null;
            }

            if (contentChanged)
            {
                // The subclass hook runs before the SelectedContentChanged listeners are told.
                selectedContentChangedImpl();
                if (SelectedContentChanged != null)
                    SelectedContentChanged(this, new System.EventArgs());
            }
        }

        protected virtual void selectedContentChangedImpl()
        {

        }

        /// <summary>
        /// Each bar gets one step per possible scroll offset and a handle sized to the visible
        /// fraction. For example, 10 content rows and 4 child rows give 7 steps and a size of 0.4.
        /// A bar is hidden when the content fits.
        /// </summary>
        private void updateScrollDisplay()
        {
            if (VerticalScrollbar)
            {
                int objectsCount = Content.GetLength(1);
                if (objectsCount > Childs.Rows)
                {
                    VerticalScrollbar.gameObject.SetActive(true);
                    VerticalScrollbar.numberOfSteps = (objectsCount - Childs.Rows) + 1;
                    VerticalScrollbar.size = (float)Childs.Rows / (float)objectsCount;
                }
                else
                    VerticalScrollbar.gameObject.SetActive(false);
            }

            if (HorizontalScrollbar)
            {
                int objectsCount = Content.GetLength(0);
                if (objectsCount > Childs.Cols)
                {
                    HorizontalScrollbar.gameObject.SetActive(true);
                    HorizontalScrollbar.numberOfSteps = (objectsCount - Childs.Cols) + 1;
                    HorizontalScrollbar.size = (float)Childs.Cols / (float)objectsCount;
                }
                else
                    HorizontalScrollbar.gameObject.SetActive(false);

            }
        }
    }
}
