/*
 * Navigates a fixed array of AbstractMenuButton with the interface axis, the Validate button and
 * the pointer. Start selects the button at the stored index, numbers each button and subscribes to
 * its pointer events. Update then moves the selection with wrap-around and calls the subclass's
 * UseSelectedButton on Validate or a click. Every move goes through SelectButton, which keeps the
 * index and the SelectedButton reference in step. Disabling the component resets the selection to
 * the first button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    public abstract class AbstractMenuDeprecated : MonoBehaviour
    {
        public AbstractMenuButton[] ButtonsOrder;

        public int SelectedButtonIndex
        {
            get
            {
                return m_selectedButtonIndex;
            }
        }

        public AbstractMenuButton SelectedButton
        {
            get
            {
                return m_selectedButton;
            }
            set
            {
                // Unity object truth test: on the first assignment no button is held yet, so there
                // is nothing to deselect.
                if (m_selectedButton)
                {
                    m_selectedButton.IsSelected = false;
                }

                m_selectedButton = value;
                m_selectedButton.IsSelected = true;
            }
        }

        private int m_selectedButtonIndex;
        private AbstractMenuButton m_selectedButton;

        public T GetButtonByName<T>(string name) where T : AbstractMenuButton
        {
            for (int i = 0; i < ButtonsOrder.Length; i++)
            {
                AbstractMenuButton button = ButtonsOrder[i];
                // Matches on the GameObject name; the cast gives null if the match is not a T, and
                // an unmatched name also gives null.
                if (button.name == name)
                {
                    return button as T;
                }
            }

            return null;
        }

        private void Start()
        {
            // Guards against indexing an empty array; the index is 0 here unless SelectButton was
            // called earlier.
            if (ButtonsOrder.Length > 0)
            {
                SelectedButton = ButtonsOrder[m_selectedButtonIndex];
            }

            for (int i = 0; i < ButtonsOrder.Length; i++)
            {
                ButtonsOrder[i].Index = i;
                ButtonsOrder[i].MouseOver += OnButtonMouseOverEventHandler;
                ButtonsOrder[i].MouseClick += OnButtonMouseClickEventHandler;
            }
        }

        private void OnDisable()
        {
            SelectButton(0);
        }

        private void OnButtonMouseOverEventHandler(object sender, EventArgs e)
        {
            AbstractMenuButton button = sender as AbstractMenuButton;
            SelectButton(button.Index);
        }

        private void OnButtonMouseClickEventHandler(object sender, EventArgs e)
        {
            UseSelectedButton();
        }

        protected virtual void Update()
        {
            float verticalInput = Input.GetAxisRaw("InterfaceVertical");
            // Only a deflection beyond 0.8 counts, and axisResetNeeded then blocks further moves
            // until the axis drops back inside that band, so one push moves exactly one step.
            if (Mathf.Abs(verticalInput) > 0.8f)
            {
                if (!axisResetNeeded)
                {
                    if (verticalInput > 0)
                    {
                        SelectPreviousButton();
                    }
                    else
                    {
                        SelectNextButton();
                    }
                    axisResetNeeded = true;
                }
            }
            else if (axisResetNeeded)
            {
                axisResetNeeded = false;
            }

            if (Input.GetButtonDown("Validate"))
            {
                UseSelectedButton();
            }
        }

        public abstract void UseSelectedButton();

        public void SelectPreviousButton()
        {
            // Wraps around: from index 0 with 4 buttons the selection goes to 3, and
            // SelectNextButton mirrors this from 3 back to 0.
            if (m_selectedButtonIndex > 0)
            {
                SelectButton(m_selectedButtonIndex - 1);
            }
            else
            {
                SelectButton(ButtonsOrder.Length - 1);
            }
        }

        public void SelectNextButton()
        {
            if (m_selectedButtonIndex < ButtonsOrder.Length - 1)
            {
                SelectButton(m_selectedButtonIndex + 1);
            }
            else
            {
                SelectButton(0);
            }
        }

        public void SelectButton(int index)
        {
            m_selectedButtonIndex = index;
            SelectedButton = ButtonsOrder[index];
        }

        private bool axisResetNeeded = false;
    }
}
