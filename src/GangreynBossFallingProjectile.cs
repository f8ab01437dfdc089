using UnityEngine;

namespace Pankapu
{
    /// <summary>
    /// Falls straight down at Speed until it impacts, and removes any track platform it passes
    /// through, leaving a pooled explosion in its place.
    /// </summary>
    public class GangreynBossFallingProjectile : Projectile
    {
        Vector3 m_startPosition;
        bool m_isAlive;

        public float Speed = 5;
        public GameObject PlatformExplosionPrefab;

        /// <summary>
        /// Explosions placed where a platform is hit.
        /// </summary>
        GameObjectPool m_explosionPool;

        protected override void Awake()
        {
            base.Awake();
            m_explosionPool = new GameObjectPool(PlatformExplosionPrefab, 1);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            PlatformExplosionPrefab = null;
            if (m_explosionPool != null)
            {
                m_explosionPool.Destroy();
                m_explosionPool = null;
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            m_isAlive = true;
            Vector3 scale = CachedTransform.localScale;
            // Mathf.Sign returns 1 for zero, so the scale x is always either 1 or -1.
            scale.x = Mathf.Sign(Random.Range(-1f, 1f));
            CachedTransform.localScale = scale;
        }

        public override void RunImpl(float deltaTime)
        {
            if (m_isAlive)
            {
                Position += Vector3.down * Speed * deltaTime;
            }
        }

        protected override void sendBackImpl(Vector3 normal)
        {
            
        }

        /// <summary>
        /// Stops the fall; RunImpl moves the projectile only while it is alive.
        /// </summary>
        protected override void impactImpl()
        {
            m_isAlive = false;
        }
        /// <summary>
        /// Ignores triggers while triggerEnterEnabled is false. Otherwise a hit platform is
        /// deactivated and an explosion appears at its position.
        /// </summary>
        void OnTriggerEnter2D(Collider2D collider)
        {
            if (!triggerEnterEnabled)
            {
                return;
            }

            FollowingTrackPlatform platform = collider.GetComponent<FollowingTrackPlatform>();
            if (platform)
            {
                GameObject explosion = m_explosionPool.GetObject();
                explosion.transform.position = platform.Position;
                explosion.SetActive(true);
                platform.gameObject.SetActive(false);
            }
        }
    }
}
