/*
 * Number slider menu element. While it is selected, holding horizontal input past 0.8 steps Value
 * by Step about every 0.1 s, and by ten times Step once held longer than 1 s. Value is clamped to
 * the range MinValue to MaxValue, and ValueChanged fires only after Start.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    public class MenuSliderElement : MenuElement
    {
        public Text Label;

        public Text Left;
        public Text Right;
        public Text Text;

        public float MaxValue = 10;
        public float MinValue = 0;
        public float Step = 1;

        // Private fields
        private bool m_timerEnabled;
        /// <summary>
        /// Time since the last step; further steps wait until it passes 0.1 s.
        /// </summary>
        private float m_timerProgress;
        private bool m_globalTimerEnabled;
        /// <summary>
        /// Time since the current hold began; past 1 s, steps become ten times larger.
        /// </summary>
        private float m_globalTimer;
        /// <summary>
        /// Keeps ValueChanged from firing before Start.
        /// </summary>
        private bool m_isInitialized;

        private float m_value;

        public event EventHandler ValueChanged;

        public float Value
        {
            get
            {
                return m_value;
            }

            // Clamps first: with MinValue 0 and MaxValue 10, setting 12 stores 10; if the stored
            // value doesn't change, neither the label nor the event is updated.
            set
            {
                var originalValue = m_value;
                m_value = Mathf.Min(MaxValue, Mathf.Max(MinValue, value));

                // Value changed - change value in text and fire event
                if (originalValue != m_value)
                {
                    Label.text = m_value.ToString();

                    if (m_isInitialized && ValueChanged != null)
                    {
                        ValueChanged(this, new EventArgs());
                    }
                }
            }
        }

        #region MonoBehaviour
        void Start()
        {
            // Re-applies the clamp to the stored value before events are enabled; if it is already
            // in range, nothing changes.
            Value = m_value;
            m_isInitialized = true;
        }

        protected override void Update()
        {
            base.Update();
            
            if (IsSelected)
            {
                // Global timer
                if (m_globalTimerEnabled)
                {
                    m_globalTimer += Time.deltaTime;
                }

                // Reset the timer until the current increment happens
                if (m_timerEnabled)
                {
                    m_timerProgress += Time.deltaTime;
                    // Ends the repeat delay, so a held input steps again about every 0.1 s.
                    if (m_timerProgress > 0.1f)
                    {
                        m_timerEnabled = false;
                    }
                }

                // Modify the value of the surrently selected parameter
                var horizontalMovement = PlayerPreferences.InterfaceInput.Move.X;
                if (Mathf.Abs(horizontalMovement) > .8f)
                {
                    if (!m_timerEnabled)
                    {
                        // Example with Step 1: holding right adds 1 per repeat for the first
                        // second, then 10 per repeat; the hold timer starts on the first step and
                        // isn't reset while the input stays held.
                        var globalTimer = m_globalTimerEnabled && m_globalTimer > 1 ? Step * 10 : Step;
                        if (horizontalMovement > 0)
                        {
                            Value += globalTimer;
                        }
                        else
                        {
                            Value -= globalTimer;
                        }
                        
                        // Intern timer
                        m_timerEnabled = true;
                        m_timerProgress = 0;

                        // Global timer
                        if(!m_globalTimerEnabled)
                        {
                            m_globalTimerEnabled = true;
                            m_globalTimer = 0;
                        }
                    }
                }
                else
                {
                    // Releasing the input (or deselecting the element) resets both timers, so the
                    // next press steps at once by Step.
                    m_timerEnabled = false;
                    m_globalTimerEnabled = false;
                }
            }
            else
            {
                m_timerEnabled = false;
                m_globalTimerEnabled = false;
            }
        }
        #endregion MonoBehaviour
    }
}
