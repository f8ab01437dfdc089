/*
 * Option picker that works while highlighted rather than focused. It never accepts focus; while
 * IsSelected is true (as when a MenuContainer selects it), horizontal input steps through Options
 * with the same hold-to-repeat timing as container navigation. Choosing an option updates either a
 * localized or a plain text display and can re-centre the arrows around the text. ValueChanged is
 * raised only after Start has chosen the initial option.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using Pankapu;
using UnityEngine;

namespace Pankapu
{
    /// <summary>
    /// SelectedValue matches Value with Equals; when Localized is set, Localization drives the
    /// display instead of Label.
    /// </summary>
    [System.Serializable]
    public class MenuRadioElementOption
    {
        /// <summary>
        /// The value of the option.
        /// </summary>
        public object Value;
        /// <summary>
        /// The label for display.
        /// </summary>
        public string Label;
        /// <summary>
        /// Indicates wether we need to use a localized version or not.
        /// </summary>
        public bool Localized;
        /// <summary>
        /// Informations for Localized text.
        /// </summary>
        public LocalizationInfo Localization;
    }

    public class MenuRadioElement : MenuElement
    {
        public List<MenuRadioElementOption> Options = new List<MenuRadioElementOption>();
        public bool LoopOptions = true;
        public bool UpdateArrowPosition;

        public RectTransform LeftArrow;
        public RectTransform RightArrow;
        public Text ValueDisplay;
        public LocalizedUIText LocalizedValueDisplay;

        #region Values
        private float m_horizontalTimerDuration = 0.5f;
        private int m_horizontalCount;
        private bool m_horizontalTimerEnabled;
        private float m_horizontalTimer;

        /// <summary>
        /// Index into Options; 0 unless SelectOption runs before Start, in which case Start begins
        /// on that option.
        /// </summary>
        private int m_selectedOptionIndex;
        #endregion

        #region Properties
        /// <summary>
        /// Refusing focus makes a container's validate press do nothing here; the element reacts
        /// only to being selected.
        /// </summary>
        public override bool CanGetFocus { get { return false; } }

        private const float m_axisTrigger = 0.75f;
        private const float m_slowTimer = 0.3f;
        private const float m_quickTimer = 0.1f;
        private const int m_timerCountTrigger = 2;
        #endregion

        public event System.EventHandler ValueChanged;

        #region Selected option
        /// <summary>
        /// False until Start assigns the first option. This keeps that first assignment, and any
        /// SelectOption call made before it, from raising ValueChanged.
        /// </summary>
        private bool m_isInitialized;

        private MenuRadioElementOption m_selectedOption;
        private MenuRadioElementOption SelectedOption
        {
            get { return m_selectedOption; }
            set
            {
                // Reference comparison; re-selecting the same option updates nothing.
                bool valueChanged = value != m_selectedOption;
                m_selectedOption = value;

                if (valueChanged)
                {
                    // A localized option needs LocalizedValueDisplay assigned; the plain branch
                    // only disables it when it is present.
                    if (m_selectedOption.Localized)
                    {
                        LocalizedValueDisplay.enabled = true;
                        LocalizedValueDisplay.Localization = m_selectedOption.Localization;
                        LocalizedValueDisplay.UpdateText(false);
                    }
                    else
                    {
                        if (LocalizedValueDisplay)
                            LocalizedValueDisplay.enabled = false;
                        ValueDisplay.text = m_selectedOption.Label;
                    }
                    if (UpdateArrowPosition)
                    {
                        // The arrows sit at minus and plus half the rendered text width, so they
                        // frame text of any length; the width comes from ValueDisplay even for
                        // localized options.
                        LeftArrow.anchoredPosition = new Vector2(-ValueDisplay.preferredWidth / 2f, LeftArrow.anchoredPosition.y);
                        RightArrow.anchoredPosition = new Vector2(ValueDisplay.preferredWidth / 2f, RightArrow.anchoredPosition.y);
                    }
                    if (m_isInitialized
                        && ValueChanged != null)
                        ValueChanged(this, new System.EventArgs());
                }
            }
        }

        /// <summary>
        /// Sets the selected value.
        /// </summary>
        public object SelectedValue
        {
            get { return m_selectedOption.Value; }
            set
            {
                // The first option whose Value equals the given value is selected; with no match
                // the selection is unchanged.
                for (int i = 0; i < Options.Count; i++)
                {
                    MenuRadioElementOption option = Options[i];
                    if (option.Value.Equals(value))
                    {
                        SelectOption(i);
                        break;
                    }
                }
            }
        }
        #endregion

        void Start()
        {
            // An empty Options list or an out-of-range index leaves the element uninitialised, so
            // ValueChanged never fires.
            if (m_selectedOptionIndex < Options.Count)
            {
                SelectedOption = Options[m_selectedOptionIndex];
                m_isInitialized = true;
            }
        }

        protected override void Update()
        {

            base.Update();
            if (IsSelected)
            {
                if (m_horizontalTimerEnabled)
                {
                    m_horizontalTimer += Time.deltaTime;
                    if (m_horizontalTimer > m_horizontalTimerDuration)
                        m_horizontalTimerEnabled = false;
                }

                // Only the X axis is read. The repeat timer works as in MenuContainer: 0.3 s waits
                // after the first two steps of a hold, 0.1 s after that, reset when the stick
                // returns within the trigger.
                float horizontalMove = PlayerPreferences.InterfaceInput.Move.X;

                if (!m_horizontalTimerEnabled)
                {
                    if (horizontalMove > m_axisTrigger)
                    {
                        SelectNextOption();

                        enabledHorizontalTimer();
                    }
                    else if (horizontalMove < -m_axisTrigger)
                    {
                        SelectPreviousOption();

                        enabledHorizontalTimer();
                    }
                }

                if (Mathf.Abs(horizontalMove) <= m_axisTrigger)
                {
                    m_horizontalTimerEnabled = false;
                    m_horizontalCount = 0;
                }
            }
        }

        private void enabledHorizontalTimer()
        {
            m_horizontalTimerEnabled = true;
            m_horizontalTimer = 0;
            m_horizontalTimerDuration = m_horizontalCount++ < m_timerCountTrigger ? m_slowTimer : m_quickTimer;
        }

        public void SelectPreviousOption()
        {
            // With LoopOptions, stepping back from index 0 wraps to the last option; without it
            // nothing happens.
            if (m_selectedOptionIndex > 0)
            {
                SelectOption(m_selectedOptionIndex - 1);
            }
            else if (LoopOptions)
            {
                SelectOption(Options.Count - 1);
            }
        }

        public void SelectNextOption()
        {
            // With 3 options and looping on, the next option after index 2 is index 0.
            if (m_selectedOptionIndex < Options.Count - 1)
            {
                SelectOption(m_selectedOptionIndex + 1);
            }
            else if (LoopOptions)
            {
                SelectOption(0);
            }
        }

        public void SelectOption(int index)
        {
            // The index must lie within Options; it is stored before the option is applied.
            m_selectedOptionIndex = index;
            SelectedOption = Options[index];
        }
    }
}
