/*
 * Fades a platform sprite's alpha when the linked AegisPlatform changes state, treating its
 * collider's enabled flag as on or off. Start sets the alpha directly, without a fade, and
 * subscribes to StateChanged. Each change then starts a timer that Run advances, easing the alpha
 * until the duration is reached.
 */
using UnityEngine;

namespace Pankapu
{
	public class StarsSeaAegisPlatform : GameElement
	{
		public float EnabledAlpha = 1f;
		public float EnabledDuration = 0.1f;
		public float DisabledAlpha = 0.5f;
		public float DisabledDuration = 0.1f;
		public Pankapu.Helper.Math.EEasingType EnabledEasing;
		public Pankapu.Helper.Math.EEasingType DisabledEasing;

		public AegisPlatform Target;
		public Animator Animator;
		public SpriteRenderer Body;

		private bool m_timerEnabled;
		private float m_timer;
		private float m_alphaStart;
		private float m_alphaModifier;
		private float m_timerDuration;
		private Pankapu.Helper.Math.EEasingType m_easing;

		private const string ACTIVATION_ANIMATION = "Activation";
		private const string DEACTIVATION_ANIMATION = "Deactivation";

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Target = null;
			Animator = null;
			Body = null;
		}

		protected override void Start()
		{
			base.Start();

			var c = Body.color;

			c.a = Target.Collider.enabled ? EnabledAlpha : DisabledAlpha;

			Body.color = c;

			Target.StateChanged += onTargetStateChangedEventHandler;
		}

		public override void Run()
		{
			base.Run();

			if (m_timerEnabled)
			{
				m_timer += Time.deltaTime;
			
				// Ease receives the elapsed time, the start value, the change and the duration.
				float time = Pankapu.Helper.Math.Ease(m_easing, m_timer, m_alphaStart, m_alphaModifier, m_timerDuration);
				var c = Body.color;

				c.a = time;

				Body.color = c;

				m_timerEnabled = m_timer < m_timerDuration;
			}
		}

		private void onTargetStateChangedEventHandler(object sender, System.EventArgs e)
		{
			if (Target.Collider.enabled)
			{
				m_timerEnabled = true;
				m_timer = 0f;
				m_timerDuration = EnabledDuration;
				m_easing = EnabledEasing;
				// Each fade starts from the configured opposite alpha, not the current one. With
				// the defaults, enabling eases from 0.5 to 1, a change of 0.5, over 0.1 seconds.
				m_alphaStart = DisabledAlpha;
				m_alphaModifier = EnabledAlpha - m_alphaStart;
			}
			else
			{
				m_timerEnabled = true;
				m_timer = 0f;
				m_timerDuration = DisabledDuration;
				m_easing = DisabledEasing;
				m_alphaStart = EnabledAlpha;
				m_alphaModifier = DisabledAlpha - m_alphaStart;
			}
		}
	}
}
