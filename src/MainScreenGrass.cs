/*
 * Draws a textured UI quad whose top edge sways sideways, for grass on the title screen. Each
 * instance picks a random speed, phase and sway width in Awake. Update advances a sine phase and
 * marks the mesh dirty every frame, so OnPopulateMesh rebuilds it. The sway amplitude is scaled by
 * m_factor, which alternates between tweening and waiting: it tweens toward 1, waits, tweens
 * toward 0.6, waits, and so on, with each duration drawn from the min and max fields.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    /// <summary>
    /// Main screen grass.
    /// </summary>
    [ExecuteInEditMode()]
    public class MainScreenGrass : MaskableGraphic
    {
        /// <summary>
        /// Min speed.
        /// </summary>
        public float MinSpeed = 0.75f;

        /// <summary>
        /// Max speed.
        /// </summary>
        public float MaxSpeed = 1.0f;

        /// <summary>
        /// Min shader offset.
        /// </summary>
        public float MinOffset = 15f;

        /// <summary>
        /// Max shader offset.
        /// </summary>
        public float MaxOffset = 25f;

        /// <summary>
        /// Factor tween min duration.
        /// </summary>
        public float FactorTweenMinDuration = 1.0f;

        /// <summary>
        /// Factor tween max duration.
        /// </summary>
        public float FactorTweenMaxDuration = 2.0f;

        /// <summary>
        /// Factor zero min duration.
        /// </summary>
        public float FactorZeroMinDuration = 1.0f;

        /// <summary>
        /// Factor zero max duration.
        /// </summary>
        public float FactorZeroMaxDuration = 2.0f;

        /// <summary>
        /// Factor one min duration.
        /// </summary>
        public float FactorOneMinDuration = 1.0f;

        /// <summary>
        /// Factor one max duration.
        /// </summary>
        public float FactorOneMaxDuration = 2.0f;

        /// <summary>
        /// Texture.
        /// </summary>
        public Texture Texture;

        /// <summary>
        /// Radians per second added to m_progress.
        /// </summary>
        private float m_speed;
        /// <summary>
        /// Sine phase; it starts at a random value so instances sway out of step.
        /// </summary>
        private float m_progress;
        private float m_offset;
        private bool m_factorTweenEnabled;
        private float m_factorTweenTimer;
        private float m_factorTweenDuration;
        private float m_factorTweenStartValue;
        private float m_factorTweenTargetValue;
        private bool m_factorWaitTimerEnabled;
        private float m_factorWaitTimer;
        private float m_factorWaitTimerDuration;
        /// <summary>
        /// Amplitude scale; it starts at 0, so the first tween grows the sway from nothing to full.
        /// </summary>
        private float m_factor;

        /// <summary>
        /// Uses Texture when set, else the material's texture, else Unity's white texture, so the
        /// quad always has something to sample.
        /// </summary>
        public override Texture mainTexture
        {
            get
            {
                if (Texture == null)
                {
                    if (material != null && material.mainTexture != null)
                    {
                        return material.mainTexture;
                    }

                    return s_WhiteTexture;
                }

                return Texture;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Sizes the rect to the texture before the sway is set up.
            nativeSize();

            m_speed = Random.Range(MinSpeed, MaxSpeed);
            m_progress = Random.Range(0f, Mathf.PI * 2f);
            m_offset = Random.Range(MinOffset, MaxOffset);

            enabledTweenTimer();
        }

        private void Update()
        {
            if (m_factorWaitTimerEnabled)
            {
                m_factorWaitTimer += Time.deltaTime;

                // Only one of the two timers runs at a time, and the end of each one starts the
                // other.
                if (m_factorWaitTimer > m_factorWaitTimerDuration)
                {
                    enabledTweenTimer();
                }
            }
            else if (m_factorTweenEnabled)
            {
                m_factorTweenTimer += Time.deltaTime;
                // Mathf.Lerp clamps its fraction, so on the frame the timer passes the duration,
                // m_factor lands exactly on the target; enabledTweenTimer relies on that exact 1
                // when it picks the next target. Example: tweening from 1 to 0.6 over 1.5 seconds
                // gives 0.8 at 0.75 seconds.
                m_factor = Mathf.Lerp(m_factorTweenStartValue, m_factorTweenTargetValue, m_factorTweenTimer / m_factorTweenDuration);

                if (m_factorTweenTimer > m_factorTweenDuration)
                {
                    enabledWaitTimer();
                }
            }

            m_progress += Time.deltaTime * m_speed;

            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();

            // Example: with m_offset 20 and m_factor 1, a sine of 1 shifts both top vertices 20
            // units right while the bottom stays fixed.
            float sin = Mathf.Sin(m_progress);

            float x = rectTransform.sizeDelta.x * 0.5f;
            float y = rectTransform.sizeDelta.y * 0.5f;

            // Vertices are centred on the local origin: 0 is bottom-left, 1 top-left, 2
            // bottom-right and 3 top-right, with UVs covering the full texture.
            vh.AddVert(Vector3.left * x + Vector3.down * y, color, new Vector2(0, 0));
            vh.AddVert(Vector3.left * x + new Vector3(sin * m_offset * m_factor, 0) + Vector3.up * y, color, new Vector2(0, 1));

            vh.AddVert(Vector3.right * x + Vector3.down * y, color, new Vector2(1, 0));
            vh.AddVert(Vector3.right * x + new Vector3(sin * m_offset * m_factor, 0) + Vector3.up * y, color, new Vector2(1, 1));

            // Two triangles cover the quad.
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(1, 3, 2);
        }

        [ContextMenu("Set Native Size")]
        private void nativeSize()
        {
            if (!mainTexture)
            {
                return;
            }

            rectTransform.sizeDelta = new Vector2(mainTexture.width, mainTexture.height);
        }

        private void enabledTweenTimer()
        {
            m_factorWaitTimerEnabled = false;
            m_factorTweenEnabled = true;
            m_factorTweenTimer = 0f;
            m_factorTweenStartValue = m_factor;
            // Any value other than exactly 1 tweens up to 1; at 1 it tweens down to 0.6.
            m_factorTweenTargetValue = m_factor != 1f ? 1f : 0.6f;
            m_factorTweenDuration = Random.Range(FactorTweenMinDuration, FactorTweenMaxDuration);
        }

        private void enabledWaitTimer()
        {
            m_factorTweenEnabled = false;
            m_factorWaitTimerEnabled = true;
            m_factorWaitTimer = 0f;
            // After the tween down to 0.6 the Zero durations apply; after reaching 1 the One
            // durations apply.
            m_factorWaitTimerDuration = m_factor != 1f ? Random.Range(FactorZeroMinDuration, FactorZeroMaxDuration) : Random.Range(FactorOneMinDuration, FactorOneMaxDuration);
        }
    }
}
