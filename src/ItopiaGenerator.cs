/*
 * Fades a generator's sprites from off to on. updateDisplay maps progress 0..1 to a colour lerp
 * for the web and to the alpha of the glow and lights, with the lights glow capped at its alpha
 * from Start. Start records that cap and shows progress 0. SetEnabled either runs an eased timer
 * in Update or jumps straight to 1.
 */
using UnityEngine;

namespace Pankapu
{
	public class ItopiaGenerator : MonoBehaviour
	{
		public SpriteRenderer Web;

		public SpriteRenderer WebGlow;

		public SpriteRenderer Lights;

		public SpriteRenderer LightsGlow;

		public Color WebDisabledColor = Color.gray;

		public Color WebEnabledColor = Color.white;

		private bool m_timerEnabled;

		private float m_timer;

		private float m_timerDuration;

	    private Pankapu.Helper.Math.EEasingType m_timerEasing;

		void Start()
	    {
			// This must run before the first updateDisplay, which overwrites LightsGlow's alpha.
			this.m_targetGlowAlpha = this.LightsGlow.color.a;
			updateDisplay(0.0f);
	    }
	    
	    void OnDestroy()
	    {
	        Web = null;
	        WebGlow = null;
	        Lights = null;
	        LightsGlow = null;
	    }
		
		private float m_targetGlowAlpha;
		
		// Makes an ease between [ 0, 1 ]
		void Update()
		{
			if (m_timerEnabled)
			{
	            m_timer += Time.deltaTime;
				float ratio = Pankapu.Helper.Math.Ease (m_timerEasing, m_timer, 0, 1, m_timerDuration, true);
				updateDisplay(ratio);
			}
		}
		
		public void SetEnabled(float duration, Pankapu.Helper.Math.EEasingType easing)
		{
			// A zero or negative duration skips the timer and shows the fully enabled state at
			// once.
			if (duration > 0)
			{
				m_timerEnabled = true;
				m_timer = 0;
				m_timerDuration = duration;
				m_timerEasing = easing;
			}
			else
			{
				updateDisplay(1.0f);
			}
		}
		
		// Modifie l'état visuel des sprites
		// progress := Allant de 0.0f > 1.0f.
		void updateDisplay(float progress)
		{
			Web.color = Color.Lerp(WebDisabledColor, WebEnabledColor, progress);
			
			// GLOW
			Color color = WebGlow.color;
			color.a = progress;
			WebGlow.color = color;
			
			// LIGHTS
			Color lightColor = Lights.color;
			lightColor.a = progress;
			Lights.color = lightColor;
			
			// LIGHTS_GLOW
			float finalProgress = progress * m_targetGlowAlpha;
			// With a starting glow alpha of 0.6, progress 0.5 gives 0.3.
			Color glowColor = LightsGlow.color;
			glowColor.a = finalProgress;
			LightsGlow.color = glowColor;
		}
	}
}
