/*
 * Shows a stream of warning rocks falling from a start point to an end point. Initialize staggers
 * each rock's timer and starts a repeating reveal. Each reveal and each Run recompute every
 * revealed rock's eased position and fade. The object deactivates itself once all revealed rocks
 * have faded out.
 */
using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Warning rocks shown before a falling rock.
	/// </summary>
	public class WindsArchipelagoFallingRockWarning : GameElement
	{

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

		public Transform[] Transforms;
		public SpriteRenderer[] Renderers;

		public Helper.Math.EEasingType Easing;

        /// <summary>
        /// Gap in seconds between rocks, used both for their start timers and for the reveal
        /// interval.
        /// </summary>
        private const float delay = 0.035f;

		private float[] m_timers;
        private Vector3[] m_offsets;
        private float m_timerDuration;
        private int m_rockCount;

        protected override void Awake()
		{
			base.Awake();

			m_timers = new float[Transforms.Length];
            m_offsets = new Vector3[Transforms.Length];
		}

		/// <summary>
		/// Event callback called when the behaviour is destroyed.
		/// </summary>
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
                // Rock i starts i x 0.035 s behind the first. For example, with 0.5 s elapsed,
                // rock 2 starts at 0.43.
                m_timers[i] = timeElapsed - i * delay;
                m_offsets[i] = new Vector3(Random.Range(-0.5f, 0.5f), 0f);

                SpriteRenderer spriteRenderer = Renderers[i];
                Color color = spriteRenderer.color;
                color.a = 0f;
                spriteRenderer.color = color;
            }
            // Reveals one more rock every 0.035 s; only revealed rocks are moved and drawn.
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

            // Stops once every rock is revealed.
            if (m_rockCount == m_timers.Length)
            {
                CancelInvoke("SpawnRock");
            }
        }

		private void compute()
		{
            // Starts false when no rock is revealed yet, so the element cannot turn itself off
            // before the first reveal.
            bool disableElement = m_rockCount > 0;
            
            for (int i = 0; i < m_rockCount; i++)
            {
				// Find progression of the rock
				float progress = Pankapu.Helper.Math.Ease(Easing, m_timers[i], 0f, 1f, m_timerDuration, true);

				SpriteRenderer currentRenderer = Renderers[i];

				// Update transform position
                Transform transform = Transforms[i];
                // Each rock keeps the random sideways offset of up to half a unit picked in
                // Initialize.
                transform.position = Vector3.Lerp(StartPosition, EndPosition, progress) + m_offsets[i]; 
                
                // Update renderer alpha
				float distance = Mathf.Abs(Transforms[i].position.y - EndPosition.y);
                // Fades out over the last two units above the end point: 1 unit away gives alpha
                // 0.5, and the end point gives 0.
                float alpha = Mathf.Min(1f, distance / 2f);
				Color color = currentRenderer.color;
				color.a = alpha;
				currentRenderer.color = color;
				if (alpha > 0f)
                {
                    disableElement = false;
                }
            }

            // Only true when every revealed rock is fully transparent.
            if (disableElement)
            {
                gameObject.SetActive(false);
            }
		}

		/// <summary>
		/// Run this instance.
		/// </summary>
		public override void Run()
		{
			base.Run();

            // Update progress
			for (int i = 0; i < m_rockCount; i++)
            {
                // Unrevealed rocks keep their staggered start time until they are revealed.
                m_timers[i] += Time.deltaTime;
            }

			// Apply it
			compute();
		}
	}
}
