/*
 * Animates a falling-rock warning as a string of sprites that travel one after another from
 * StartPosition to EndPosition. Initialize staggers a timer for each sprite by 0.035 s, gives each
 * a random horizontal jitter and hides them all. It then starts a repeating SpawnRock call that
 * releases one more sprite every 0.035 s. Run advances the timers of released sprites, and compute
 * places each sprite on the eased path, fading it as it nears the end height. Once every released
 * sprite is fully transparent, the object deactivates itself.
 */
using Pankapu.Helper;
using UnityEngine;

namespace Pankapu
{
    public class FlowerFieldFallingRockWarning : GameElement
    {
        public Transform[] Transforms;
        /// <summary>
        /// Indexed with the same i as Transforms and sized from it, so it needs at least as many
        /// entries.
        /// </summary>
        public SpriteRenderer[] Renderers;
        public Math.EEasingType Easing;
        private const float delay = 0.035f;
        private float[] m_timers;
        private Vector3[] m_offsets;
        private float m_timerDuration;
        private int m_rockCount;

        public Vector3 StartPosition
        {
            get;
            set;
        }

        public Vector3 EndPosition
        {
            get;
            set;
        }

        protected override void Awake()
        {
            base.Awake();
            m_timers = new float[Transforms.Length];
            m_offsets = new Vector3[Transforms.Length];
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Transforms = null;
            Renderers = null;
            m_timers = null;
            m_offsets = null;
        }

        public void Initialize(float timeElapsed, float duration, Vector3 startPosition, Vector3 endPosition)
        {
            m_rockCount = 0;
            for (int i = 0; i < m_timers.Length; i++)
            {
                // Later sprites start behind: with 0.5 s elapsed, sprite 2 starts at 0.5 - 0.07 =
                // 0.43 s.
                m_timers[i] = timeElapsed - i * delay;
                m_offsets[i] = new Vector3(Random.Range(-0.5f, 0.5f), 0f);

                SpriteRenderer renderer = Renderers[i];
                Color color = renderer.color;
                color.a = 0f;
                renderer.color = color;
            }

            // The first call runs immediately, so sprite 0 appears at once; the rest follow one
            // every 0.035 s until SpawnRock cancels the repeat.
            InvokeRepeating("SpawnRock", 0f, delay);
            m_timerDuration = duration;
            Position = startPosition;
            StartPosition = startPosition;
            EndPosition = endPosition;
        }

        private void SpawnRock()
        {
            m_rockCount++;

            compute();

            if (m_rockCount == m_timers.Length)
            {
                CancelInvoke("SpawnRock");
            }
        }

        private void compute()
        {
            // Starts true only once a sprite has been released, so a warning with nothing spawned
            // is not switched off.
            bool canBeDeactivated = m_rockCount > 0;
            for (int i = 0; i < m_rockCount; i++)
            {
                float progress = Math.Ease(Easing, m_timers[i], 0f, 1f, m_timerDuration);
                SpriteRenderer renderer = Renderers[i];
                Transform transform = Transforms[i];
                transform.position = Vector3.Lerp(StartPosition, EndPosition, progress) + m_offsets[i];

                float verticalDist = Mathf.Abs(Transforms[i].position.y - EndPosition.y);
                // Alpha is the remaining vertical distance divided by 2, capped at 1. A sprite
                // stays fully opaque until 2 units above the end, shows 0.5 at 1 unit, and reaches
                // 0 on arrival.
                float newAlpha = Mathf.Min(1f, verticalDist / 2);
                Color color = renderer.color;
                color.a = newAlpha;
                renderer.color = color;

                if (newAlpha > 0f)
                {
                    canBeDeactivated = false;
                }
            }

            if (canBeDeactivated)
            {
                gameObject.SetActive(false);
            }
        }

        public override void Run()
        {
            base.Run();
            for (int i = 0; i < m_rockCount; i++)
            {
                m_timers[i] += Time.deltaTime;
            }

            compute();
        }
    }
}
