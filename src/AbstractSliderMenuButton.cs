/*
 * Slider-style menu button holding a float Value clamped to MinValue..MaxValue. While the button
 * is selected, Update reads the horizontal interface axis and moves Value by Step, with a short
 * delay between repeats. Once the axis has been held for over a second, each repeat moves by ten
 * steps. Subclasses render the value in ValueChangedImpl, and outside listeners get ValueChanged
 * only after Start has run.
 */
using System;
using UnityEngine;

namespace Pankapu
{
    public abstract class AbstractSliderMenuButton : AbstractMenuButton
    {
        public event EventHandler ValueChanged;

        public float MinValue;
        public float MaxValue;
        public float Step;

        public float Value
        {
            get
            {
                return m_value;
            }
            set
            {
                float previousValue = m_value;
                // Clamp example with Min 0 and Max 10: assigning 12 stores 10, and if 10 was
                // already stored nothing is raised.
                m_value = Mathf.Min(MaxValue, Mathf.Max(MinValue, value));
                bool changed = previousValue != m_value;
                if (changed)
                {
                    ValueChangedImpl();

                    if (m_isInitialized)
                    {
                        if (ValueChanged != null)
                        {
                            ValueChanged(this, new EventArgs());
                        }
                    }
                }
            }
        }

        private bool m_timerEnabled;
        private float m_timerProgress;

        private bool m_globalTimerEnabled;
        private float m_globalTimer;

        private bool m_isInitialized;
        private float m_value;

        protected abstract void ValueChangedImpl();

        private void Start()
        {
            // Runs the clamp once against the serialized bounds; ValueChangedImpl runs only if
            // clamping changes the value, and ValueChanged stays silent because m_isInitialized is
            // still false.
            Value = m_value;
            m_isInitialized = true;
        }

        private void Update()
        {
            if (IsSelected)
            {
                if (m_globalTimerEnabled)
                {
                    m_globalTimer += Time.deltaTime;
                }

                if (m_timerEnabled)
                {
                    m_timerProgress += Time.deltaTime;

                    // m_timerEnabled blocks new steps until 0.1 s have passed, so holding the axis
                    // repeats a step about every 0.1 s.
                    if (m_timerProgress > 0.1f)
                    {
                        m_timerEnabled = false;
                    }
                }

                float horizontalInput = Input.GetAxisRaw("InterfaceHorizontal");
                if (Mathf.Abs(horizontalInput) > 0.8f)
                {
                    if (!m_timerEnabled)
                    {
                        // m_globalTimer counts from the first step of a continuous hold: with Step
                        // 1, each repeat adds 1 for the first second and 10 after that.
                        float stepValue = m_globalTimerEnabled && m_globalTimer > 1f ? Step * 10f : Step;

                        if (horizontalInput > 0)
                        {
                            Value += stepValue;
                        }
                        else
                        {
                            Value -= stepValue;
                        }
                        m_timerEnabled = true;
                        m_timerProgress = 0f;

                        if (!m_globalTimerEnabled)
                        {
                            m_globalTimerEnabled = true;
                            m_globalTimer = 0f;
                        }
                    }
                }
                else
                {
                    // Releasing the axis clears both timers, so the next push steps at once and at
                    // the base Step.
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
    }
}
