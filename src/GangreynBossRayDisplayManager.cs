/*
 * Hands out pooled ray displays from a scene singleton that is found lazily. Spawn sets everything
 * the display reads in OnEnable before it activates the display.
 */
using UnityEngine;

namespace Pankapu
{
	public class GangreynBossRayDisplayManager : MonoBehaviour
	{
		public GangreynBossRayDisplay Prefab;

		private MonoBehaviourPool<GangreynBossRayDisplay> m_pool;

		protected static GangreynBossRayDisplayManager s_singleton;

		public static GangreynBossRayDisplayManager Singleton
		{
			get
			{
				if (s_singleton == null)
				{
					s_singleton = GameObject.FindObjectOfType<GangreynBossRayDisplayManager>();
				}
				return s_singleton;
			}
		}

		void Awake()
		{
			m_pool = new MonoBehaviourPool<GangreynBossRayDisplay>(Prefab, 1, true, null);
		}

		void OnDestroy()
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

		public GangreynBossRayDisplay Spawn(Vector3 startPosition, Vector2 direction, Vector2 size, float warningDuration, int sortingOrder)
		{
			var ray = m_pool.GetObject();
			ray.Size = size;
			// Places the display at the ray's midpoint for a unit direction: start (0,0),
			// direction (1,0) and size.x 10 give (5,0).
			ray.Position = startPosition + (Vector3)direction * size.x * .5f;
			ray.EulerAngles = new Vector3(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
			ray.WarningDuration = warningDuration;
			ray.SortingOrder = sortingOrder * ray.Renderers.Length;

			// Setup texture offset
			for (int i = 0; i < ray.TextureOffset.Length; i++)
			{
				var item = ray.TextureOffset[i];
				for (int j = 0; j < item.Textures.Length; j++)
				{
					// Tiling shrinks as the ray gets thicker: size.y 2 gives 3 repeats, and size.y
					// 6 gives 1.
					item.Textures[j].Tiling = new Vector2(6 / size.y, 1);
				}
			}

			ray.gameObject.SetActive(true);

			return ray;
		}
	}
}
