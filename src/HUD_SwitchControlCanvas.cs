/*
 * Briefly shows which circle control mode is selected, Rotation or Direction, then fades it out.
 * At Start, and whenever Run sees that PlayerPreferences.CircleControl has changed, it enables the
 * matching image and restarts a visible timer. After VisibleDuration seconds, the group's alpha is
 * eased from 1 down to 0 over FadeOutDuration.
 */
using UnityEngine;
using UnityEngine.UI;
using Pankapu.Helper;
using PMath = Pankapu.Helper.Math;

namespace Pankapu
{
    /// <summary>
    /// Display animated switch from control type
    /// </summary>
    public class HUD_SwitchControlCanvas : GameElement
    {
        // ==============================================
        #region Fields
        // ==============================================
        public CanvasGroup Group;
        public Image Rotation;
        public Image Direction;

        /// <summary>
        /// Seconds the group stays fully visible before the fade out starts.
        /// </summary>
        public float VisibleDuration = 5.0f;

        public float FadeOutDuration = 1.0f;
        public PMath.EEasingType FadeOUtEasing = PMath.EEasingType.CubicInOut;

        private bool m_visibleTimerEnabled = false;
        private float m_visibleTimer = 0.0f;
        private bool m_fadeOutTimerEnabled = false;
        private float m_fadeOutTimer = 0.0f;

	    /// <summary>
	    /// Last mode seen. Run compares it with the preference each time to detect a change.
	    /// </summary>
	    private PlayerPreferences.ECircleControl m_circleControlType;
        // -----------------------------------------

        #endregion Fields
        // ==============================================
        #region MonoBehaviour functions
        // ==============================================
        protected override void Start()
        {
            base.Start();

            m_circleControlType = PlayerPreferences.Singleton.CircleControl;
            m_visibleTimerEnabled = true;
            // Start does not set Group.alpha, so the first display uses the alpha set in the
            // scene.
            m_visibleTimer = 0.0f;
            updateControlDisplay();
        }

        public override void Run()
        {
            base.Run();

            if (m_fadeOutTimerEnabled)
            {
                m_fadeOutTimer += Time.deltaTime;
                // Eases alpha from 1 with a change of -1 over FadeOutDuration.
                Group.alpha = PMath.Ease(FadeOUtEasing, m_fadeOutTimer, 1.0f, -1.0f, FadeOutDuration);
                if (m_fadeOutTimer > FadeOutDuration)
                    m_fadeOutTimerEnabled = false;
            }

            if (m_visibleTimerEnabled)
            {
                m_visibleTimer += Time.deltaTime;
                // When the visible time ends, this timer stops and the fade-out timer starts from
                // 0.
                if(m_visibleTimer > VisibleDuration)
                {
                    m_visibleTimerEnabled = false;

                    m_fadeOutTimerEnabled = true;
                    m_fadeOutTimer = 0.0f;
                }
            }

            // A change is found by polling. Alpha returns to 1, any fade out is cancelled and the
            // visible timer restarts.
            if (m_circleControlType != PlayerPreferences.Singleton.CircleControl)
            {
                m_circleControlType = PlayerPreferences.Singleton.CircleControl;

                Group.alpha = 1.0f;

                m_fadeOutTimerEnabled = false;
                m_visibleTimerEnabled = true;
                m_visibleTimer = 0.0f;

                updateControlDisplay();
            }
        }
        // -----------------------------------------

        #endregion // MonoBehaviour functions
        // ==============================================
        #region Functions
        // ==============================================
        private void updateControlDisplay()
        {
            // Shows only the image for the current mode; any other enum value hides both.
            Rotation.enabled = PlayerPreferences.Singleton.CircleControl == PlayerPreferences.ECircleControl.Rotation;
            Direction.enabled = PlayerPreferences.Singleton.CircleControl == PlayerPreferences.ECircleControl.Direction;
        }
        // -----------------------------------------

        #endregion Functions
    }
}
