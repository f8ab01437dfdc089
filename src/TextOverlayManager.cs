using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Shows text overlays (time or life changes) at world positions, from a pool of the prefab.
	/// </summary>
	public class TextOverlayManager : MonoBehaviour
	{
		public TextOverlay Prefab;
		public Transform Container;

		private MonoBehaviourPool<TextOverlay> m_pool;

		private void Awake()
		{
			m_pool = new MonoBehaviourPool<TextOverlay>(Prefab, 1, true, Container);
		}

		private void OnDestroy()
		{
			if (m_pool != null)
			{
				m_pool.Destroy();
				m_pool = null;
			}
			Prefab = null;
			Container = null;
		}

		public TextOverlay CreateOverlay(TextOverlay.EType type, string text, Vector3 position)
		{
			TextOverlay overlay = m_pool.GetObject();
			overlay.Show(type, text, position);
			return overlay;
		}
	}
}
