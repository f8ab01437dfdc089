/*
 * A projectile that moves horizontally at Speed and ends its attack once it leaves the ground
 * object it was launched on. Each RunImpl casts a ray from its position along GroundCheckDirection
 * and calls EndAttack if Ground is not among the hits within GroundCheckDistance. On impact it
 * hides its sprite, stops its particles, stops the loop sound and shows an impact animation. It
 * disables itself only after both the impact object and the particles have raised Disabled.
 */
using UnityEngine;
using System;

namespace Pankapu
{
    public class FrogThrowingWeaponProjectile : Projectile
    {
        #region PUBLIC_FIELDS

        public SpriteRenderer Renderer;
        public ParticleSystemController Particles;
        public SkeletonAnimationAutoDisable Impact;

        public float GroundCheckDistance = 2.0f;

        [Header("Sound")]
        public FMODUnity.StudioEventEmitter LoopEmitter;
        #endregion

        #region PRIVATE_FIELDS

        /// <summary>
        /// Static buffer shared by all instances so that raycasts allocate nothing; hits beyond the
        /// first 10 are dropped.
        /// </summary>
        private static RaycastHit2D[] m_groundCheck = new RaycastHit2D[10];

        private bool m_isAlive;
        /// <summary>
        /// Effects still running after an impact. impactImpl sets it to 2, and each Disabled event
        /// takes one away.
        /// </summary>
        private int m_disableCount;
        #endregion

        #region PROPERTIES

        public GameObject Ground
        {
            get;
            set;
        }

        public Vector2 GroundCheckDirection
        {
            get;
            set;
        }

        public float Speed
        {
            get;
            set;
        }
        #endregion

        #region UNITY_CALLBACKS

        protected override void Awake()
        {
            base.Awake();

            Impact.Disabled += onImpactDisabledEventHandler;
            Particles.Disabled += onParticlesDisabledEventHandler;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Renderer = null;

            if (Particles)
                Particles.Disabled -= onParticlesDisabledEventHandler;

            Particles = null;

            if (Impact)
                Impact.Disabled -= onImpactDisabledEventHandler;
            
            Impact = null;

            LoopEmitter = null;
            Ground = null;
        }
        #endregion

        #region EVENT_HANDLERS
        private void onImpactDisabledEventHandler(object sender, EventArgs e)
        {
            checkDisable();
        }

        private void onParticlesDisabledEventHandler(object sender, EventArgs e)
        {
            checkDisable();
        }

        private void checkDisable()
        {
            // Reaches 0 on the second Disabled event after impactImpl, which is when the
            // projectile disables itself.
            if (--m_disableCount == 0)
                disable();
        }
        #endregion

        #region PRIVATE_METHODS
        #endregion

        #region PUBLIC_METHODS

        public override void Initialize()
        {
            base.Initialize();

            Impact.gameObject.SetActive(false);
            Particles.gameObject.SetActive(true);
            Renderer.enabled = true;
            m_isAlive = true;

            LoopEmitter.Play();
        }

        public override void RunImpl(float deltaTime)
        {
            if (m_isAlive && Ground != null)
            {
                // The mask allows only Ground's layer; the loop then narrows the match to the
                // Ground object itself, so other objects on that layer do not count.
                var totalHits = Physics2D.RaycastNonAlloc(Position, GroundCheckDirection, m_groundCheck, GroundCheckDistance, 1 << Ground.layer);
                var found = false;

                for (var i = 0; i < totalHits; i++)
                {
                    if(m_groundCheck[i].collider.gameObject == Ground)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                    EndAttack(false);
            }

            // Movement is along world x only, whatever GroundCheckDirection is. Example: Speed 4
            // and deltaTime 0.02 give 0.08 units per frame.
            if (m_isAlive)
            {
                var newPosition = Position;
                var direction = LookingToTheRight ? Speed : -Speed;
                newPosition.x += direction * deltaTime;
                Position = newPosition;
            }
        }

        protected override void sendBackImpl(Vector3 normal)
        {
            // Sending the projectile back only reverses its horizontal direction; the normal is
            // ignored.
            LookingToTheRight = !LookingToTheRight;
        }

        protected override void impactImpl()
        {
            m_isAlive = false;

            LoopEmitter.Stop();

            // Two Disabled events are awaited, one from Impact and one from Particles (see
            // checkDisable).
            m_disableCount = 2;
            Impact.gameObject.SetActive(true);
            Renderer.enabled = false;
            Particles.Stop();
        }
        #endregion
    }
}
