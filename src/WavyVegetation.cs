/*
 * Drives a sprite's wave shader by cycling a strength factor between MinFactor and 1. Awake picks
 * a random starting end and begins a tween. Update then alternates between tweening to the
 * opposite end and waiting a random time there, and pushes each new factor to the material.
 */
using System;
using UnityEngine;

namespace Pankapu
{
	[RequireComponent(typeof(SpriteRenderer))]
	public class WavyVegetation : FloatingObject
	{
        public SpriteRenderer Renderer;

		/// <summary>
		/// Packed with WaveSpeed and WaveOffsetRatio into the four components of the shader's _Wave
		/// vector. That vector is only sent in Awake, so later edits to these fields have no
		/// effect.
		/// </summary>
		public Vector2 WaveSize = new Vector2(0.02f, 0.02f);
		public float WaveSpeed = 5f;
		public float WaveOffsetRatio = 100f;

		/// <summary>
		/// Random.Range bounds for the wait at MinFactor. The One pair is used while resting at 1,
		/// and the Tween pair sets the length of each transition.
		/// </summary>
		public float FactorZeroMinDuration = 1f;
        public float FactorZeroMaxDuration = 2f;
        public float FactorOneMinDuration = 1f;
        public float FactorOneMaxDuration = 2f;
        public float FactorTweenMinDuration = 1f;
        public float FactorTweenMaxDuration = 2f;

		public float MinFactor = 0.25f;

		/// <summary>
		/// Only one of the tween and wait phases runs at a time, because each enable method turns
		/// the other off.
		/// </summary>
		private bool m_factorTweenEnabled;
		private float m_factorTweenTimer;
		private float m_factorTweenDuration;

		private float m_factorTweenStartValue;
		private float m_factorTweenTargetValue;

		private bool m_factorWaitTimerEnabled;
		private float m_factorWaitTimer;
		private float m_factorWaitTimerDuration;

        private Material m_rendererMaterial;

		void Awake()
		{
			// Random.Range with ints excludes the upper bound, so this is a coin flip between the
			// two ends of the cycle.
			Factor = UnityEngine.Random.Range(0, 2) == 0 ? MinFactor : 1f;

            // Reading material gives this renderer its own material instance, so setting
            // _WaveFactor here does not change other sprites that share the asset.
            m_rendererMaterial = Renderer.material;
            m_rendererMaterial.SetVector("_Wave", new Vector4(WaveSize.x, WaveSize.y, WaveSpeed, WaveOffsetRatio));
			m_rendererMaterial.SetFloat("_WaveFactor", Factor);

			enabledTweenTimer();
		}

		void OnDestroy()
		{
			Renderer = null;
			m_rendererMaterial = null;
		}

		protected override void Update()
		{
			base.Update();

			if (m_factorWaitTimerEnabled)
			{
				m_factorWaitTimer += Time.deltaTime;
				if (m_factorWaitTimer > m_factorWaitTimerDuration)
				{
					enabledTweenTimer();
				}
			}
			else if (m_factorTweenEnabled)
			{
				m_factorTweenTimer += Time.deltaTime;
				// Lerp clamps its fraction to 0..1, so the last frame, once the timer has passed
				// the duration, lands exactly on the target. For example, 1 to 0.25 over 2 s gives
				// 0.625 at 1 s.
				Factor = Mathf.Lerp(m_factorTweenStartValue, m_factorTweenTargetValue, m_factorTweenTimer / m_factorTweenDuration);
				m_rendererMaterial.SetFloat("_WaveFactor", Factor);
				if (m_factorTweenTimer > m_factorTweenDuration)
				{
					enabledWaitTimer();
				}
			}
		}

		private void enabledTweenTimer()
		{
			m_factorWaitTimerEnabled = false;

			m_factorTweenEnabled = true;
			m_factorTweenTimer = 0f;
			m_factorTweenStartValue = Factor;
			// Heads to the opposite end: any value other than exactly 1 goes up to 1. This test
			// holds because the clamped Lerp leaves Factor exactly at MinFactor or 1.
			m_factorTweenTargetValue = Factor != 1f ? 1f : MinFactor;
			m_factorTweenDuration = UnityEngine.Random.Range(FactorTweenMinDuration, FactorTweenMaxDuration);
		}

		private void enabledWaitTimer()
		{
			m_factorTweenEnabled = false;

			m_factorWaitTimerEnabled = true;
			m_factorWaitTimer = 0f;
			// Resting at MinFactor (any value other than 1) uses the Zero range, and resting at 1
			// uses the One range.
			m_factorWaitTimerDuration = Factor != 1f ? UnityEngine.Random.Range(FactorZeroMinDuration, FactorZeroMaxDuration) : UnityEngine.Random.Range(FactorOneMinDuration, FactorOneMaxDuration);
		}
	}
}
