/*
 * Combines timed gamepad vibration requests into one output per frame and picks which gamepad
 * button style to display. SetVibration queues a request taken from a pool. Each Update advances
 * every request, keeps the strongest left and right strengths among the live ones, returns expired
 * ones to the pool and sends the result to the active device. When vibrations are off in the
 * preferences, the device receives zero and queued requests are neither advanced nor removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
    public class GamePadManager : AutoCreationSingleton<GamePadManager>
    {
        #region Public

        #region Internal classes

        /// <summary>
        /// Reusable vibration request; Initialize resets all of its state, so a pooled instance
        /// carries nothing over.
        /// </summary>
        public class VibrationInfo
        {
            public void Initialize(float leftVibration, float rightVibration, float duration)
            {
                m_timer              = 0f;
                LeftVibration        = leftVibration;
                RightVibration       = rightVibration;
                m_duration           = duration;
                m_creationFrame = UnityEngine.Time.frameCount;
            }
            
            // Returns false when it has to be destroyed
            public bool Update()
            {
                // Avoid unexpected behaviours
                if (UnityEngine.Time.frameCount == m_creationFrame)
                    return true;
                
                // The creation frame is skipped so a request made mid-frame gets its full
                // duration; a zero duration is kept only through the frame that created it.
                m_timer += UnityEngine.Time.deltaTime;
                
                // Returns false once elapsed time reaches the duration, telling the caller to drop
                // the request.
                return !(m_timer >= m_duration);
            }

            #region Properties

            public float LeftVibration { get; private set; }
            public float RightVibration { get; private set; }

            #endregion
            
            #region Private storage

            private float m_timer;
            private float m_duration;
            private int m_creationFrame;
            #endregion
        }
        #endregion
        
        #region Properties

        /// <summary>
        /// With the Keyboard setting, the style comes from connected devices: PlayStation only if
        /// some device name contains PlayStation and none contains Xbox, otherwise XBox, including
        /// when no gamepad is connected. Any other setting is returned as is.
        /// </summary>
        public static PlayerPreferences.EControlsDisplay GamepadDisplay
        {
            get
            {
                if (PlayerPreferences.Singleton.ControlsDisplay == PlayerPreferences.EControlsDisplay.Keyboard)
                {
                    bool playStation = false;
                    bool xbox = false;

                    foreach (InControl.InputDevice device in InControl.InputManager.Devices)
                    {
                        // Because of the else, a name containing both words counts only as
                        // PlayStation.
                        if (device.Name.Contains("PlayStation"))        playStation = true;
                        else if (device.Name.Contains("Xbox"))          xbox = true;
                    }

                    return (!playStation || xbox) ? PlayerPreferences.EControlsDisplay.XBox : PlayerPreferences.EControlsDisplay.PlayStation;
                }
            
                return PlayerPreferences.Singleton.ControlsDisplay;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Requests stack; overlapping ones do not add up, and the stronger value wins for each
        /// motor.
        /// </summary>
        public void SetVibration(float leftVibration, float rightVibration, float duration)
        {
            m_vibrationInfo.Add(getVibrationInfo(leftVibration, rightVibration, duration));
        }

        #endregion
        #endregion

        #region Private

        private VibrationInfo getVibrationInfo(float leftVibration, float rightVibration, float duration)
        {
            VibrationInfo newInfo;
            
            // Reuse a freed instance when one exists instead of allocating one per request.
            if (m_pool.Count > 0)
                newInfo = m_pool.Dequeue();
            else
                newInfo = new VibrationInfo();
            
            newInfo.Initialize(leftVibration, rightVibration, duration);
            
            return newInfo;
        }

        private void freeVibrationInfo(VibrationInfo info) 
        { m_pool.Enqueue(info); }
        
        #region Unity events

        private void Update()
        {
            // Update vibration
            float leftVibration = 0f;
            float rightVibration = 0f;

            if (PlayerPreferences.Singleton.Vibrations)
            {
                // Vibrations
                for (int i = m_vibrationInfo.Count - 1; i >= 0; i--)
                {
                    // The loop walks backwards so RemoveAt does not shift entries that have not
                    // been visited yet.
                    VibrationInfo info = m_vibrationInfo[i];

                    if (info.Update())
                    {
                        if (info.LeftVibration > leftVibration)     leftVibration = info.LeftVibration;
                        if (info.RightVibration > rightVibration)   rightVibration = info.RightVibration;
                    }
                    else
                    {
                        m_vibrationInfo.RemoveAt(i);
                        freeVibrationInfo(info);
                    }
                }
            }
            
            // Set vibration values
            InControl.InputManager.ActiveDevice.Vibrate(leftVibration, rightVibration);
        }

        #endregion
        #endregion

        #region Private storage
        private Queue<VibrationInfo> m_pool = new Queue<VibrationInfo>();
        private List<VibrationInfo> m_vibrationInfo = new List<VibrationInfo>();
        #endregion
    }
}
