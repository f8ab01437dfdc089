using UnityEngine;
using System;

namespace Pankapu
{
    public abstract class SequencerItem : GameElement
    {
        public abstract bool IsGenerator { get; }

        public delegate void EnabledEventHandler(SequencerItem source, EnabledEventArgs args);
        public class EnabledEventArgs : EventArgs
        {
            public EnabledEventArgs(float timeElapsed, float sequenceDuration)
            {
                TimeElapsed = timeElapsed;
                SequenceDuration = sequenceDuration;
            }

            public float TimeElapsed
            {
                get;
                set;
            }

            public float SequenceDuration
            {
                get;
                set;
            }
        }

        public delegate void DisabledEventHandler(SequencerItem source, DisabledEventArgs args);
        public class DisabledEventArgs : EventArgs
        {
            public DisabledEventArgs(float timeElapsed)
            {
                TimeElapsed = timeElapsed;
            }

            public float TimeElapsed
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Event trigerred by Warn;  able to warn the item before is was disabled so that you could do funny stuff like
        /// stop physics, or load some ressources or start a particle system emission
        /// to avoid animation lag... (example)
        /// warning, we are not sure how stable this is for now.  Do not disable the sequencer Item from this event... 
        /// </summary>
        public event EnabledEventHandler WarningBeforeEnableStart;

        /// <summary>
        /// Event trigerred by the sequencer
        /// </summary>
        public event EnabledEventHandler EnabledFromSequence;

        public event DisabledEventHandler WarningBeforeDisableStart;

        /// <summary>
        /// Event trigerred by the sequencer
        /// </summary>
        public event DisabledEventHandler DisabledFromSequence;

        /// <summary>
        /// time before the item is enabled (when there is an animation before
        /// really enable the item)
        /// </summary>
        [Tooltip("time before the item is enabled (when there is an animation before really enable the item)")]
        public float BeforeEnabledDuration;


        /// <summary>
        /// time before the item is disabled (when there is an animation before 
        /// really disable the item)
        /// </summary>
        [Tooltip("time before the item is disabled (when there is an animation before really disable the item)")]
        public float BeforeDisabledDuration;

        /// <summary>
        /// Both argument objects are reused for every raise, so handlers must copy any values they
        /// want to keep after returning.
        /// </summary>
        private EnabledEventArgs m_enabledEventArgs = new EnabledEventArgs(0f, 0f);
        private DisabledEventArgs m_disabledEventArgs = new DisabledEventArgs(0f);
        private bool m_isSequenceEnabled;
        public StatusInfo Status = new StatusInfo();

        public virtual void ComputeDurations()
        {
        }

        #region Properties

        public bool IsSequenceEnabled
        {
            get
            {
                return m_isSequenceEnabled;
            }
        }

        /// <summary>
        /// Per-target cycle offset that the sequencer adds to each window's times and advances
        /// after the last window closes.
        /// </summary>
        public float Increment
        {
            get;
            set;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Events fire only when the state actually changes, so repeating the same state each frame
        /// raises nothing.
        /// </summary>
        public void SetIsSequenceEnabled(bool sequenceEnabled, float timeElapsed, float sequenceDuration)
        {
            bool canTriggerChange = sequenceEnabled != m_isSequenceEnabled;
            m_isSequenceEnabled = sequenceEnabled;
            
            if (canTriggerChange)
            {
                if (m_isSequenceEnabled)
                {
                    if (EnabledFromSequence != null)
                    {
                        m_enabledEventArgs.TimeElapsed = timeElapsed;
                        m_enabledEventArgs.SequenceDuration = sequenceDuration;
                        EnabledFromSequence(this, m_enabledEventArgs);
                    }

                    // A generator drops back to disabled right after its enable event, so the next
                    // enable call is a change again and fires once more.
                    if (IsGenerator)
                    {
                        m_isSequenceEnabled = false;
                    }
                }
                else
                {
                    if (DisabledFromSequence != null)
                    {
                        m_disabledEventArgs.TimeElapsed = timeElapsed;
                        DisabledFromSequence(this, m_disabledEventArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Shares m_enabledEventArgs with EnabledFromSequence, so a warning raised in between
        /// overwrites the values seen by earlier handlers.
        /// </summary>
        public void ThrowWarningBeforeEnabledStart(float timeElapsed, float sequenceDuration)
        {
            if (WarningBeforeEnableStart != null)
            {
                m_enabledEventArgs.TimeElapsed = timeElapsed;
                m_enabledEventArgs.SequenceDuration = sequenceDuration;
                WarningBeforeEnableStart(this, m_enabledEventArgs);
            }
        }

        public void ThrowWarningBeforeDisabledStart(float timeElapsed)
        {
            if (WarningBeforeDisableStart != null)
            {
                m_disabledEventArgs.TimeElapsed = timeElapsed;
                WarningBeforeDisableStart(this, m_disabledEventArgs);
            }
        }

        #endregion

        /// <summary>
        /// Public status record with no reads or writes in this class; Initialized starts false.
        /// </summary>
        public class StatusInfo
        {
            public bool Initialized;
            public bool Enabled;
            public float Time;
            public float Duration;

            public StatusInfo()
            {
                Initialized = false;
            }
        }
    }
}
