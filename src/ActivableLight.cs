/*
 * Scales a light object and its 2D trigger circle between an enabled and a disabled size, easing
 * each change over a set duration. Sequencer enable and disable events both go through the
 * LightIsOn setter, which starts a transition and, when Timer is nonzero, a countdown. Run
 * advances the transition each frame and, once the countdown reaches Timer, switches the light off
 * again. Awake records the collider's original radius, which every later radius update reuses.
 */
using UnityEngine;

namespace Pankapu
{
	[ExecuteInEditMode]
	public class ActivableLight : SequencerItem
	{
		public float DisabledScale = 1f;
		public float DisabledTransitionDuration = 1f;

		public bool Enabled;
		public float EnabledScale = 4f;
		public float EnabledTransitionDuration = 2f;
		public CircleCollider2D LightCollider;

		private bool m_transitionEnabled;
		private float m_transitionTimerProgress;
		private float m_transitionTimerDuration;
		private float m_sourceScale;
		private float m_targetScale;
		private float m_scaleModifier;
        private bool m_timerEnabled;
        private float m_timerProgress;

        public override bool IsGenerator
		{
			get
			{
				return false;
			}
		}

		public float Timer { get; set; }

        #region Unity methods.
		
		protected override void Awake()
        {
            base.Awake();

            EnabledFromSequence += onEnabledFromSequenceEventHandler;
			DisabledFromSequence += onDisabledFromSequenceEventHandler;

            if (LightCollider)
            {
                // Base radius taken from the serialized collider before any scaling code touches
                // it; updateScale derives every later radius from it.
                m_colliderBaseRadius = LightCollider.radius;
            }

            // Sets the backing field directly rather than the setter, so a light that starts
            // enabled snaps to EnabledScale without a transition and without starting the
            // countdown.
            m_lightIsOn = Enabled;
            if (LightCollider)
            {
                LightCollider.enabled = Enabled;
            }

            if (Enabled)
            {
                // The target must be set before updateScale so the collider radius comes out equal
                // to the base radius at full scale.
                m_targetScale = EnabledScale;
                updateScale(EnabledScale);
            }
        }

        private void updateScale(float scale)
        {
            m_transform.localScale = new Vector3(scale, scale, scale);

            if (LightCollider)
            {
                // Keeps the collider's world radius fixed at base times target during the whole
                // transition, so the trigger area jumps to its final size at once. Example: base
                // 0.5, target 4, current scale 1 gives local radius 2, world radius 2 = 0.5 * 4.
                LightCollider.radius = m_colliderBaseRadius * (m_targetScale / scale);
            }
        }

        public override void Run()
        {
            base.Run();

            if (m_transitionEnabled)
            {
                m_transitionTimerProgress += Time.deltaTime;

                float scale;
                // Once the elapsed time reaches the duration, the exact target is used and the
                // transition stops, so the scale ends on the target value.
                if (m_transitionTimerProgress >= m_transitionTimerDuration)
                {
                    scale = m_targetScale;
                    m_transitionEnabled = false;
                }
                else
                {
                    // Arguments are elapsed time, start scale, total change (target minus source)
                    // and duration.
                    scale = Helper.Math.EaseOutCubic(m_transitionTimerProgress, m_sourceScale, m_scaleModifier, m_transitionTimerDuration);
                }

                updateScale(scale);
            }

            if (m_timerEnabled)
            {
                m_timerProgress += Time.deltaTime;
                // The light only counts down while on; switching it off through the setter also
                // clears m_timerEnabled.
                if (m_timerProgress >= Timer)
                {
                    LightIsOn = false;
                }
            }
        }

        #endregion

        private void onEnabledFromSequenceEventHandler(SequencerItem source, SequencerItem.EnabledEventArgs args)
        {
			LightIsOn = true;
		}

		private void onDisabledFromSequenceEventHandler(SequencerItem source, SequencerItem.DisabledEventArgs args)
        {
			LightIsOn = false;
		}

		private bool m_lightIsOn;
		private float m_colliderBaseRadius;
		public bool LightIsOn
		{
			get
			{
				return m_lightIsOn;
			}
			set
			{
				// Transitions only start on a real change, but the countdown below restarts on
				// every assignment of true.
				var hasChanged = value != m_lightIsOn;
                m_lightIsOn = value;

				if (hasChanged)
				{
					if (LightCollider)
					{
						LightCollider.enabled = value;
					}

					if (value)
					{
						StartTransition(EnabledScale, EnabledTransitionDuration);
					}
					else
					{
						StartTransition(DisabledScale, DisabledTransitionDuration);
                        m_timerEnabled = false;
                    }
				}

                // Timer 0 means the light never switches itself off; assigning true again to a lit
                // light restarts its countdown from zero.
                if (m_lightIsOn && Timer != 0)
                {
                    m_timerEnabled = true;
                    m_timerProgress = 0f;
                }
            }
		}

		private void StartTransition(float targetScale, float duration)
		{
			m_transitionEnabled = true;
			m_transitionTimerProgress = 0f;
			m_transitionTimerDuration = duration;
			// Starting from the current x scale lets a reversal mid-transition continue smoothly
			// from wherever the light is.
			m_sourceScale = m_transform.localScale.x;
			m_targetScale = targetScale;
			m_scaleModifier = m_targetScale - m_sourceScale;
		}
    }
}
