/*
 * Animates a mushroom platform and its stem. A landing from GroundChange plays the landing sound
 * and spores and starts a short bounce, down then back up. PhysicPreRun runs the bounce, then,
 * once no element stands on the ground, eases back to the idle origin and continues an idle sine
 * bob. After each move the stem's vertical scale is stretched to follow the ground's height.
 * Becoming visible or invisible toggles the component, and with it the event listener.
 */
using UnityEngine;

namespace Pankapu
{
    public class UnderTheRootsMushroomPlatform : GameElement
    {
        public MovingGround Ground;
        public Transform Stem;
        public SpriteRenderer StemRenderer;
        public float StemHeight;

        public ParticleSystemController SporesFX;

        public FMODUnity.StudioEventEmitter LandEmitter;


        public float IdlePositionOffset = 0.04f;
        public float IdleLoopMinDuration = 5;
        public float IdleLoopMaxDuration = 6;

        public float GoingDownDuration = 0.05f;
        public float GoingUpDuration = 0.2f;
        /// <summary>
        /// Bounce depth, also used as the idle bob amplitude; negative values move down.
        /// </summary>
        public float PositionOffset = -0.08f;

        /// <summary>
        /// Timer state for the landing bounce; m_timerProgress also drives the return ease and the
        /// idle loop.
        /// </summary>
        private bool m_timerEnabled;
        private float m_timerProgress;
        private float m_timerDuration;

        private float m_startPosition;

        /// <summary>
        /// Set when the bounce ends, to glide from m_goToIdleOriginPositionStart by the stored
        /// offset back to the idle origin.
        /// </summary>
        private bool m_goToIdleOriginPosition;
        private float m_goToIdleOriginPositionStart;
        private float m_goToIdleOriginPositionOffset;

        /// <summary>
        /// Ground height at Awake, which the idle bob and the stem stretch are measured from.
        /// </summary>
        private float m_idlePositionOrigin;
        private float m_idleRandomOffset;
        private float m_idleLoopDuration;

        private float m_stemInitialScale;

        #region Unity API

        protected override void Awake()
        {
            base.Awake();

            if (this.StemHeight == 0)
            {
                // A StemHeight of 0 means it is taken from the renderer's bounds.
                this.StemHeight = this.StemRenderer.bounds.size.y;
            }

            m_stemInitialScale = this.Stem.localScale.y;

            m_idlePositionOrigin = this.Ground.transform.position.y;
            // Random starting phase per mushroom for the idle bob.
            m_idleRandomOffset = UnityEngine.Random.Range(0, 2 * (float)Mathf.PI);
            m_idleLoopDuration = Random.Range(IdleLoopMinDuration, IdleLoopMaxDuration);
        }

        protected override void Start()
        {
            base.Start();

            var renderer = this.GetComponent<Renderer>();

            // Starts disabled when a renderer on this object is not visible; OnBecameVisible
            // enables it later.
            if (renderer != null && !renderer.isVisible)
            {
                this.enabled = false;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Display, this.OnGroundChangeEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Display, this.OnGroundChangeEventHandler);
        }

        #endregion Unity API


        #region IGameElement

        public override bool HasPhysicPreRun { get { return true; } }
        public override void PhysicPreRun()
        {
            base.PhysicPreRun();

            if (m_timerEnabled)
            {
                m_timerProgress += Time.deltaTime;

                // The phase runs from 0 to π/2 during GoingDownDuration, then on to π during
                // GoingUpDuration. Example: GoingDown 0.05 at progress 0.025 gives π/4, sin 0.707,
                // offset about -0.057 with PositionOffset -0.08. Past π the sine turns negative
                // and is clamped to 0.
                float factor = (m_timerProgress < GoingDownDuration) ?
                    ((Mathf.PI * 0.5f) * (m_timerProgress / GoingDownDuration)) :
                    ((Mathf.PI * 0.5f) + ((Mathf.PI * 0.5f) * ((m_timerProgress - GoingDownDuration) / GoingUpDuration)));

                float offset = Mathf.Max(0, Mathf.Sin(factor));
                this.Ground.Position = new Vector3(this.Ground.Position.x, m_startPosition + offset * PositionOffset, this.Ground.Position.z);
                // The stem scales with the ground's distance from the idle origin. Example:
                // StemHeight 2 and the ground 0.08 below origin give 0.96 of the initial scale.
                this.Stem.localScale = new Vector3(this.Stem.localScale.x, m_stemInitialScale * (1 + (this.Ground.Position.y - m_idlePositionOrigin) / this.StemHeight), this.Stem.localScale.z);


                if (m_timerProgress > m_timerDuration)
                {
                    m_timerEnabled = false;
                    m_timerProgress = 0;
                    m_goToIdleOriginPosition = true;
                    m_goToIdleOriginPositionStart = this.Ground.Position.y;
                    // Stores the current height and the distance to the idle origin for the return
                    // ease.
                    m_goToIdleOriginPositionOffset = m_idlePositionOrigin - m_goToIdleOriginPositionStart;

                }
            }
            else if (this.Ground.GroundElements.Count == 0)
            {
                m_timerProgress += Time.deltaTime;

                if (m_goToIdleOriginPosition)
                {
                    // Cubic ease-out over 0.3 s, capped at 1; at 1 the timer resets and the idle
                    // bob begins.
                    float factor = Mathf.Min(1, Pankapu.Helper.Math.EaseOutCubic(m_timerProgress, 0, 1f, 0.3f, true));

                    this.Ground.Position = new Vector3(this.Ground.Position.x, m_goToIdleOriginPositionStart + m_goToIdleOriginPositionOffset * factor, this.Ground.Position.z);
                    this.Stem.localScale = new Vector3(this.Stem.localScale.x, m_stemInitialScale * (1 + (this.Ground.Position.y - m_idlePositionOrigin) / this.StemHeight), this.Stem.localScale.z);

                    if (factor == 1)
                    {
                        m_timerProgress = 0;
                        m_goToIdleOriginPosition = false;
                    }
                }
                else
                {
                    // With m_idleRandomOffset zeroed by a landing and the timer reset, the bob
                    // starts at sin(0), right at the origin where the ease ended.
                    float t = m_idleRandomOffset + (m_timerProgress / m_idleLoopDuration) * Mathf.PI * 2;
                    float offset = Mathf.Sin(t);
                    this.Ground.Position = new Vector3(this.Ground.Position.x, m_idlePositionOrigin + offset * PositionOffset, this.Ground.Position.z);
                    this.Stem.localScale = new Vector3(this.Stem.localScale.x, m_stemInitialScale * (1 + (this.Ground.Position.y - m_idlePositionOrigin) / this.StemHeight), this.Stem.localScale.z);

                }

            }
        }

        #endregion IGameElement

        #region Events Handler

        private void OnGroundChangeEventHandler(PankapuEventArgs args)
        {
            GroundChangeEvent groundEvent = args.Event as GroundChangeEvent;
            // Landings during a running bounce are ignored.
            if (groundEvent.NewGround == this.gameObject && !m_timerEnabled)
            {
                this.LandEmitter.Play();
                this.SporesFX.Play();
                this.SporesFX.EnableEmission = true;


                m_startPosition = this.Ground.Position.y;
                m_timerEnabled = true;
                // Zeroed so the idle bob after this landing starts at its origin.
                m_idleRandomOffset = 0;
                m_timerProgress = 0;
                m_timerDuration = GoingDownDuration + GoingUpDuration;
            }
            else if (groundEvent.PreviousGround == this.gameObject && this.Ground.GroundElements.Count == 0)
            {
                // Spores stop only when the last element has left this ground.
                this.SporesFX.EnableEmission = false;
            }
        }

        private void OnBecameVisible()
        {
            // Toggling enabled also adds or removes the ground-change listener through OnEnable
            // and OnDisable.
            this.enabled = true;
        }

        private void OnBecameInvisible()
        {
            this.enabled = false;
        }

        #endregion Events Handler
    }

}
