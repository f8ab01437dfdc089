/*
 * Flickers a set of glow sprites by alternating two phases. In the steady phase, which lasts a
 * random time between the StayVisible bounds, each sprite shows its original alpha. In the blink
 * phase, which lasts a random time between the Blink duration bounds, alpha toggles between zero
 * and the original at short random intervals. Start caches the original alphas and picks the first
 * phase with even odds. Run advances the active phase timer and, separately, the interval timer
 * that does the toggling.
 */
using UnityEngine;

namespace Pankapu
{
	public class ItopiaScreenBlink : GameElement 
	{
		public SpriteRenderer[] GlowRenderers;
		
		public float StayVisibleMinDuration = 5f;
		public float StayVisibleMaxDuration = 8f;
		
		public float BlinkMinDuration = 0.5f;
		public float BlinkMaxDuration = 1.5f;
		public float BlinkMinInterval = 0.02f;
		public float BlinkMaxInterval = 0.05f;
		
		private float[] m_startAlphas;

		private bool m_stayVisibleTimerEnabled;
		private float m_stayVisibleTimer;
		private float m_stayVisibleTimerDuration;

		private bool m_blinkTimerEnabled;
		private float m_blinkTimer;
		private float m_blinkTimerDuration;
		
		private bool m_blinkIntervalTimerEnabled;
		private float m_blinkIntervalTimer;
		private float m_blinkIntervalTimerDuration;

		private bool m_visible;

		protected override void OnDestroy()
		{
			base.OnDestroy();
			GlowRenderers = null;
			m_startAlphas = null;
		}

		protected override void Start()
		{
			base.Start();
			// The original alphas must be cached before visible() first runs, since it restores
			// them from this array by index.
			m_startAlphas = new float[GlowRenderers.Length];
			for (int i = 0; i < GlowRenderers.Length; i++)
			{
				m_startAlphas[i] = GlowRenderers[i].color.a;
			}
			
			if (Random.Range(0f, 1f) < 0.5f)
			{
				startStayVisibleTimer();
			}
			else
			{
				startBlinking();
			}
		}

		private void startStayVisibleTimer()
		{
			visible();
			
			m_stayVisibleTimerEnabled = true;
			m_stayVisibleTimer = 0;
			m_stayVisibleTimerDuration = Random.Range(StayVisibleMinDuration, StayVisibleMaxDuration);
			
			// Stopping the interval timer ends the flicker with the glow lit.
			m_blinkIntervalTimerEnabled = false;
		}

		private void startBlinking()
		{
			m_blinkTimerEnabled = true;
			m_blinkTimer = 0;
			m_blinkTimerDuration = Random.Range(BlinkMinDuration, BlinkMaxDuration);

			startBlinkInterval();
			// A blink phase always opens with the glow hidden.
			invisible();
		}
		
		private void startBlinkInterval()
		{
			m_blinkIntervalTimerEnabled = true;
			m_blinkIntervalTimer = 0;
			m_blinkIntervalTimerDuration = Random.Range(BlinkMinInterval, BlinkMaxInterval);
		}

		private void visible()
		{
			m_visible = true;
			for (int i = 0; i < GlowRenderers.Length; i++)
			{
				var glowRenderer = GlowRenderers[i];
				var c = glowRenderer.color;
				c.a = m_startAlphas[i];
				glowRenderer.color = c;
			}
		}

		private void invisible()
		{
			m_visible = false;
			for (int i = 0; i < GlowRenderers.Length; i++)
			{
				var glowRenderer = GlowRenderers[i];
				var c = glowRenderer.color;
				c.a = 0;
				glowRenderer.color = c;
			}
		}

		public override void Run()
		{
			base.Run();
			
			if (m_stayVisibleTimerEnabled)
			{
				m_stayVisibleTimer += Time.deltaTime;
				if (m_stayVisibleTimer > m_stayVisibleTimerDuration)
				{
					m_stayVisibleTimerEnabled = false;
					startBlinking();
				}
			}
			else if (m_blinkTimerEnabled)
			{
				m_blinkTimer += Time.deltaTime;
				if (m_blinkTimer > m_blinkTimerDuration)
				{
					m_blinkTimerEnabled = false;
					startStayVisibleTimer();
				}
			}
			
			// At most one toggle happens per Run call, because the interval restarts after each
			// one. With intervals of 0.02 to 0.05 seconds, a blink phase of 0.5 to 1.5 seconds
			// yields roughly 10 to 75 toggles, fewer at low frame rates.
			if (m_blinkIntervalTimerEnabled)
			{
				m_blinkIntervalTimer += Time.deltaTime;
				if (m_blinkIntervalTimer > m_blinkIntervalTimerDuration)
				{
					if (m_visible)
					{
						invisible();
					}
					else
					{
						visible();
					}
					
					startBlinkInterval();
				}
			}
		}
	}
}
