/*
 * Turns a grid of child menu elements into a navigable menu. While the container has focus, stick
 * input moves the selection through Childs, and the validate button hands focus down to the
 * selected child. Selection and focus are separate states. SelectedChild is the highlighted child
 * (its IsSelected, the cursor position and SelectedChildChanged all follow it), while FocusedChild
 * is the child that currently owns input. Focusing a child raises the container's cancel-disable
 * count and subscribes to the child's LostFocus, whose handler undoes both, so a cancel press
 * closes only the innermost focused element. On gaining focus the container picks a default child;
 * on losing it, it unfocuses and clears that child, optionally keeping it as the next default.
 */
using UnityEngine;

namespace Pankapu
{
    public class MenuContainer : MenuElement
    {
        /// <summary>
        /// Concrete, serializable subclass that holds the child grid. The navigation code treats
        /// its flat index as row-major, adding Cols to move one row down and 1 to move one column
        /// right.
        /// </summary>
        [System.Serializable]
        public class ChildsArray : MultidimensionalArray<MenuElement> { }
        /// <summary>
        /// A single instance, reused for every SelectedChildChanged and FocusedChildChanged event
        /// this container raises.
        /// </summary>
        private System.EventArgs m_eventArgs = new System.EventArgs();

        /// <summary>
        /// Indicates wether we want to save the selected menu item.
        /// Useful for android version.
        /// </summary>
        public bool SaveSelectedChild = true;

        #region Values
        
        /// <summary>
        /// Being a counter, each disable must be matched by a decrement; validation works again
        /// only when it is back to 0.
        /// </summary>
        private int m_disableValidateButtonCount;
        private int m_selectedItemX;
        private int m_selectedItemY;
        private MenuElement m_selectedChild;
        /// <summary>
        /// The childs items.
        /// </summary>
        public ChildsArray Childs;
        /// <summary>
        /// The default element to select.
        /// </summary>
        public MenuElement DefaulChild;
        #endregion

        #region Properties
        /// <summary>
        /// Defines wether we want to disable the validate button or not.
        /// </summary>
        public int DisableValidateButtonCount
        {
            get { return m_disableValidateButtonCount; }
            set { m_disableValidateButtonCount = value; }
        }

        /// <summary>
        /// Returns true if the comptor is over to 0.
        /// </summary>
        public bool ValidateButtonIsDisabled { get { return DisableValidateButtonCount > 0; } }

        /// <summary>
        /// Gets the index of the selected child.
        /// </summary>
        public int SelectedChildIndex
        {
            // Flat position of the selected child in Childs, found by searching the array on each
            // read; the navigation methods add or subtract Cols or 1 from it.
            get { return Childs.GetElementIndex(SelectedChild); }
        }

        /// <summary>
        /// Gets the selected child.
        /// </summary>
        public MenuElement SelectedChild
        {
            get { return m_selectedChild; }
            // The old child is deselected before the new one is selected, so assigning the same
            // child turns IsSelected off and back on and runs its IsSelectedChanged twice; the
            // cursor update and the event happen only when the reference differs.
            set
            {
                bool valueChanged = m_selectedChild != value;

                if (m_selectedChild)
                    m_selectedChild.IsSelected = false;

                m_selectedChild = value;

                if (m_selectedChild)
                    m_selectedChild.IsSelected = true;

                if (valueChanged)
                {
                    // The cursor reads SelectedChild from the topmost focused container, so it
                    // must be updated after m_selectedChild is stored.
                    MenuCursor.Singleton.UpdatePosition();

                    if (SelectedChildChanged != null)
                        SelectedChildChanged(this, m_eventArgs);
                }
            }
        }

        public event System.EventHandler SelectedChildChanged;

        /// <summary>
        /// Child currently owning input after a validate press or a FocusChild call; null when no
        /// child is focused.
        /// </summary>
        public MenuElement FocusedChild { get; protected set; }
        public event System.EventHandler FocusedChildChanged;

        /// <summary>
        /// Wait before a held stick repeats a vertical move; enabledVerticalTimer recalculates it
        /// on every move.
        /// </summary>
        private float m_verticalTimerDuration = 0.5f;
        /// <summary>
        /// Number of vertical moves made in the current hold; reset to 0 when the stick returns
        /// inside the trigger zone.
        /// </summary>
        private int m_verticalCount;
        private bool m_verticalTimerEnabled;
        private float m_verticalTimer;

        private float m_horizontalTimerDuration = 0.5f;
        private int m_horizontalCount;
        private bool m_horizontalTimerEnabled;
        private float m_horizontalTimer;

        /// <summary>
        /// Stick deflection beyond which a move counts; the same value is the release threshold
        /// that resets the repeat state.
        /// </summary>
        private const float m_axisTrigger = 0.75f;
        /// <summary>
        /// The first m_timerCountTrigger moves of a hold are followed by m_slowTimer seconds of
        /// wait and later ones by m_quickTimer, so a held direction scrolls faster over time.
        /// </summary>
        private const float m_slowTimer = 0.3f;
        private const float m_quickTimer = 0.1f;
        private const int m_timerCountTrigger = 2;

        private bool m_inputEnabled = true;

        public bool InputEnabled
        {
            get { return m_inputEnabled; }
            set
            {
                m_inputEnabled = value;
            }
        }

        /// <summary>
        /// Gets the type of the element.
        /// </summary>
        public override EType Type { get { return EType.MenuContainer; } }

        /// <summary>
        /// Containers always accept focus, which lets a parent container's FocusChild hand input to
        /// them.
        /// </summary>
        public override bool CanGetFocus
        {
            get { return true; }
        }
        #endregion Properties

        protected override void Update()
        {
            base.Update();
            // Navigation runs only while this container owns input. It must have focus, must not
            // have gained it this frame (so the press that focused it is not acted on again), and
            // its selected child must not itself be focused.
            if (!JustGotFocus
                && HasFocus
                && (!SelectedChild || !SelectedChild.HasFocus)
                && InputEnabled)
            {
                if (SelectedChild)
                {
                    #region Vertical move
                    // A move fires at once when the timer is off; while the timer runs, the held
                    // direction is ignored until the duration elapses.
                    if (m_verticalTimerEnabled)
                    {
                        m_verticalTimer += Time.deltaTime;
                        if (m_verticalTimer > m_verticalTimerDuration)
                            m_verticalTimerEnabled = false;
                    }

                    // One read of the move value feeds both axes, so a diagonal push can move the
                    // selection vertically and horizontally in the same frame.
                    Vector2 direction = PlayerPreferences.InterfaceInput.Move.Value;

                    if (!m_verticalTimerEnabled)
                    {
                        // Go down
                        if (direction.y < -m_axisTrigger)
                        {
                            SelectElementAtBottom();
                            enabledVerticalTimer();
                        }
                        // Go up
                        else if (direction.y > m_axisTrigger)
                        {
                            SelectElementAtTop();
                            enabledVerticalTimer();
                        }
                    }

                    // Letting the stick back inside the trigger zone cancels the wait and the
                    // repeat count, so the next push moves immediately and starts again at the
                    // slow rate.
                    if (Mathf.Abs(direction.y) <= m_axisTrigger)
                    {
                        m_verticalTimerEnabled = false;
                        m_verticalCount = 0;
                    }
                    #endregion

                    #region Horizontal move
                    if (m_horizontalTimerEnabled)
                    {
                        m_horizontalTimer += Time.deltaTime;
                        if (m_horizontalTimer > m_horizontalTimerDuration)
                            m_horizontalTimerEnabled = false;
                    }

                    if (!m_horizontalTimerEnabled)
                    {
                        // Go left
                        if (direction.x < -m_axisTrigger)
                        {
                            SelectElementAtLeft();
                            enabledHorizontalTimer();
                        }

                        // Go right
                        if (direction.x > m_axisTrigger)
                        {
                            SelectElementAtRight();
                            enabledHorizontalTimer();
                        }
                    }

                    if (Mathf.Abs(direction.x) <= m_axisTrigger)
                    {
                        m_horizontalTimerEnabled = false;
                        m_horizontalCount = 0;
                    }
                    #endregion
                }
                // Validate focuses the selected child; FocusChild ignores children whose
                // CanGetFocus is false, so on those the press has no effect here.
                if (!ValidateButtonIsDisabled && PlayerPreferences.InterfaceInput.Validate.WasPressed)
                {
                    FocusSelectedChild();
                }
                // Subclass hook called on every frame the container owns input, even when no child
                // is selected.
                inputImpl();
            }

        }

        private void enabledVerticalTimer()
        {
            m_verticalTimerEnabled = true;
            m_verticalTimer = 0;
            // The post-increment compares the old count. With a trigger of 2, the wait after the
            // first and second moves of a hold is 0.3 s, and after the third and later moves it is
            // 0.1 s.
            m_verticalTimerDuration = m_verticalCount++ < m_timerCountTrigger ? m_slowTimer : m_quickTimer;
        }

        private void enabledHorizontalTimer()
        {
            m_horizontalTimerEnabled = true;
            m_horizontalTimer = 0;
            // Same repeat rule as the vertical timer, with its own count.
            m_horizontalTimerDuration = m_horizontalCount++ < m_timerCountTrigger ? m_slowTimer : m_quickTimer;
        }

        /// <summary>
        /// Specific implementation for input impl.
        /// </summary>
        protected virtual void inputImpl() { }

        /// <summary>
        /// Selects the element at the bottom of the current one.
        /// </summary>
        protected virtual void SelectElementAtBottom()
        {
            // Starts one row down at the same column. If that row has no usable element near the
            // column, the search keeps stepping down whole rows until one is found or the array
            // ends; with nothing found the selection stays put. With Cols 3 and the selection at
            // 1, index 4 is tried first, then 7, 10 and so on.
            int index = SelectedChildIndex + Childs.Cols;

            if (index < Childs.Items.Length)
            {
                MenuElement element = getNearestElementOnRow(index);

                while (!element && index < Childs.Items.Length)
                {
                    index += Childs.Cols;
                    if (index < Childs.Items.Length)
                        element = getNearestElementOnRow(index);
                }

                if (element)
                {
                    SelectedChild = element;
                    InterfaceSoundManager.Singleton.NavigationEmitter.Play();
                }
            }
        }

        /// <summary>
        /// Selects the element at the top of the current one.
        /// </summary>
        protected virtual void SelectElementAtTop()
        {
            // Mirror of the downward search, stepping up by Cols while the index stays at 0 or
            // above.
            int index = SelectedChildIndex - Childs.Cols;

            if (index > -1)
            {
                MenuElement element = getNearestElementOnRow(index);

                while (!element && index > -1)
                {
                    index -= Childs.Cols;
                    if (index > -1)
                        element = getNearestElementOnRow(index);
                }

                if (element)
                {
                    SelectedChild = element;
                    InterfaceSoundManager.Singleton.NavigationEmitter.Play();
                }
            }
        }

        /// <summary>
        /// Selects the element at the left of the current one.
        /// </summary>
        protected virtual void SelectElementAtLeft()
        {
            int currentIndex = SelectedChildIndex;
            int index = currentIndex - 1;
            bool valueWasChanged = false;

            // The column test uses the starting index, so nothing moves from the first column.
            // Otherwise each index to the left is tried in turn, each with a fallback up and down
            // its column, and the walk can run past the row start into earlier rows. From index 4
            // with Cols 3, index 3 is checked first, then 2, 1 and 0.
            for (; index > -1 && currentIndex % Childs.Cols > 0; index--)
            {
                MenuElement element = getNearestElementOnCol(index);
                if (element)
                {
                    valueWasChanged = true;
                    SelectedChild = element;
                    InterfaceSoundManager.Singleton.NavigationEmitter.Play();
                    break;
                }
            }
        }

        /// <summary>
        /// Selects the element at the right of the current one.
        /// </summary>
        protected virtual void SelectElementAtRight()
        {
            int currentIndex = SelectedChildIndex;
            int index = currentIndex + 1;
            bool valueWasChanged = false;

            // Mirror of the leftward walk: nothing moves from the last column, and indexes run
            // upward to Childs.Length.
            for (; index < Childs.Length && currentIndex % Childs.Cols < Childs.Cols - 1; index++)
            {
                MenuElement element = getNearestElementOnCol(index);
                if (element)
                {
                    valueWasChanged = true;
                    SelectedChild = element;
                    InterfaceSoundManager.Singleton.NavigationEmitter.Play();
                    break;
                }
            }
        }

        /// <summary>
        /// Gets the nearest menu element based on a row Y position.
        /// </summary>
        private MenuElement getNearestElementOnRow(int childIndex)
        {
            // Returns the element at childIndex if it exists and is active and enabled. Otherwise
            // each pass widens the offset by one, reading the slot to the left first and the slot
            // to the right only when the element in hand is a null reference. The search spans the
            // flat array, not just one row. The final check discards anything unusable, so the
            // result is a usable element or null.
            MenuElement element = Childs[childIndex];

            for (int offset = 1;
                (element == null ||
                !element.gameObject.activeSelf ||
                !element.enabled) &&
                (childIndex - offset >= 0 || childIndex + offset < Childs.Length); offset++)
            {
                if (Childs.Cols == 1)
                {
                    element = null;
                    return element;
                }

                int offsetLeft = childIndex - offset;
                if (offsetLeft >= 0)
                {
                    element = Childs[childIndex - offset];
                }

                int offsetRight = childIndex + offset;

                if (element == null && offsetRight < Childs.Length)
                    element = Childs[childIndex + offset];
            }

            if (element == null || !element.gameObject.activeSelf || !element.enabled)
                element = null;

            return element;
        }

        /// <summary>
        /// Gets the nearest menu element based on a col X position.
        /// </summary>
        private MenuElement getNearestElementOnCol(int childIndex)
        {
            // Same scheme as the row search but stepping by whole rows: offsets Cols, 2×Cols and
            // so on, above first and below only when the element in hand is a null reference. With
            // a single column, an unusable starting element yields null at once.
            MenuElement element = Childs[childIndex];

            for (int offset = Childs.Cols;
                (element == null ||
                !element.gameObject.activeSelf ||
                !element.enabled) &&
                (childIndex - offset >= 0
                || childIndex + offset < Childs.Length);
                offset += Childs.Cols)
            {
                if (Childs.Cols == 1)
                {
                    element = null;
                    return element;
                }

                if (childIndex - offset >= 0)
                {
                    element = Childs[childIndex - offset];
                }

                if (element == null && childIndex + offset < Childs.Length)
                    element = Childs[childIndex + offset];
            }

            if (element == null || !element.gameObject.activeSelf || !element.enabled)
                element = null;

            return element;
        }

        protected override void gotFocusImpl()
        {
            // The selection is cleared on losing focus, so each time focus returns this normally
            // falls through to selectDefaultElement.
            base.gotFocusImpl();

            if (SelectedChild == null)
                selectDefaultElement();
        }

        protected override void lostFocusImpl()
        {
            base.lostFocusImpl();

            // The child is unfocused before the selection is cleared. With SaveSelectedChild on,
            // the child becomes DefaulChild, so the next focus returns to it.
            if (SelectedChild)
            {
                SelectedChild.HasFocus = false;
                
                if (SaveSelectedChild)
                    DefaulChild = SelectedChild;

                SelectedChild = null;
            }
        }

        /// <summary>
        /// Selects the default element of the container.
        /// </summary>
        protected virtual void selectDefaultElement()
        {
            // DefaulChild only needs an active GameObject here, while the fallback scan also
            // demands an enabled component. The scan picks the first usable child in array order.
            // If exactly one child is usable it is focused straight away, so a single-entry menu
            // passes input to that entry without a validate press.
            if(DefaulChild && DefaulChild.gameObject.activeSelf)
                SelectedChild = DefaulChild;
            else
            {
                int count = 0;
                for (int i = 0; i < Childs.Items.Length; i++)
                {
                    MenuElement child = Childs.Items[i];

                    if (child != null && child.gameObject.activeSelf && child.enabled)
                    {
                        if (count == 0)
                        {
                            SelectedChild = child;
                        }
                        count++;
                    }
                }

                if (count == 0)
                    SelectedChild = null;
                else if (count == 1)
                    FocusSelectedChild();
            }
        }

        private void FocusSelectedChild()
        {
            FocusChild(SelectedChild);
        }

        /// <summary>
        /// A null child clears FocusedChild; a child that cannot get focus is ignored entirely.
        /// Focusing raises this container's DisableCancelButtonCount, so while the child holds
        /// input the cancel press acts only on the child; the LostFocus subscription undoes this
        /// when the child closes. FocusedChildChanged fires only when the reference changes.
        /// </summary>
        public void FocusChild(MenuElement child)
        {
            if (!child || child.CanGetFocus)
            {
                bool changed = child != FocusedChild;

                FocusedChild = child;

                if (child)
                {
                    child.HasFocus = true;
                    child.LostFocus += OnFocusedChildLostFocusEventHandler;
                    DisableCancelButtonCount++;
                }
                if (changed && FocusedChildChanged != null)
                    FocusedChildChanged(this, m_eventArgs);
            }
        }

        /// <summary>
        /// Runs when the focused child loses focus. It releases the cancel-disable count taken in
        /// FocusChild, then resets FocusedChild to null.
        /// </summary>
        private void OnFocusedChildLostFocusEventHandler(object sender, System.EventArgs e)
        {
            SelectedChild.LostFocus -= OnFocusedChildLostFocusEventHandler;
            DisableCancelButtonCount--;
            // Deselect the focus
            FocusChild(null);
        }
    }
}
