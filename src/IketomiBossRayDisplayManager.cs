/*
 * Spawns pooled ray displays through a scene-wide singleton. Spawn takes an object from the pool,
 * sets its size, placement, rotation, warning time, sorting and texture tiling, and activates it
 * last so its OnEnable reads those values.
 */
using UnityEngine;

namespace Pankapu
{
    // le manager d'affichage de ray pour projectile
    public class IketomiBossRayDisplayManager : MonoBehaviour
    {
        public IketomiBossRayDisplay Prefab;

        private MonoBehaviourPool<IketomiBossRayDisplay> m_pool;

        protected static IketomiBossRayDisplayManager s_singleton;
        public static IketomiBossRayDisplayManager Singleton
        {
            get
            {
                // Found once with FindObjectOfType and cached; OnDestroy clears the cache only
                // when this instance is the cached one.
                if (s_singleton == null)
                {
                    s_singleton = FindObjectOfType<IketomiBossRayDisplayManager>();
                }

                return s_singleton;
            }
        }

        private void Awake()
        {
            m_pool = new MonoBehaviourPool<IketomiBossRayDisplay>(Prefab, 1, true);
        }

        private void OnDestroy()
        {
            Prefab = null;

            if (m_pool != null)
            {
                m_pool.Destroy();
                m_pool = null;
            }

            if (s_singleton == this)
            {
                s_singleton = null;
            }
        }

        public IketomiBossRayDisplay Spawn(Vector3 startPosition, Vector2 direction, Vector2 size, float warningDuration, int sortingOrder, float offsetSpeedMultiplier = 1)
        {
            var bossRay = m_pool.GetObject();

            bossRay.Size = size;
            // Centres the ray half its length along a unit direction: start (0,0,0), direction
            // (1,0) and length 10 give (5,0,0).
            bossRay.Position = startPosition + (Vector3)direction * size.x * 0.5f;
            bossRay.EulerAngles = new Vector3(0, 0, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
            bossRay.WarningDuration = warningDuration;
            // Scaled by renderer count: order 2 with 3 renderers adds 6 to each renderer's
            // sortingOrder.
            bossRay.SortingOrder = sortingOrder * bossRay.Renderers.Length;

            for (int i = 0; i < bossRay.TextureOffset.Length; i++)
            {
                var textureOffset = bossRay.TextureOffset[i];
                textureOffset.OffsetSpeedMultiplier = offsetSpeedMultiplier;

                for (int j = 0; j < textureOffset.Textures.Length; j++)
                {
                    // One texture repeat per 6 units of length, so a length of 12 gives tiling 2.
                    textureOffset.Textures[j].Tiling = new Vector2(size.x / 6.0f, 1.0f);
                }
            }

            bossRay.gameObject.SetActive(true);

            return bossRay;
        }
    }
}
