// Stand-in for the engine (UnityEngine): a UI transform; its anchored position lives in the transform's local position.
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		private readonly Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
		private readonly Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
		private Vector2 m_pivot = new Vector2(0.5f, 0.5f);

		public RectTransform() { }

		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		public Vector2 pivot { get { return m_pivot; } set { Vector2 p = anchoredPosition; m_pivot = value; anchoredPosition = p; } }

		// Position of the pivot from the anchors' reference point in the parent's rect.
		public Vector2 anchoredPosition
		{
			get { Vector3 l = localPosition; return new Vector2(l.x, l.y) - AnchorReference(); }
			set { Vector2 r = AnchorReference(); localPosition = new Vector3(r.x + value.x, r.y + value.y, localPosition.z); }
		}

		// The rect in local space: the anchors' span of the parent plus sizeDelta, placed around the pivot.
		public Rect rect
		{
			get
			{
				Vector2 parentSize = ParentRect().size;
				Vector2 size = new Vector2(parentSize.x * (m_anchorMax.x - m_anchorMin.x) + sizeDelta.x, parentSize.y * (m_anchorMax.y - m_anchorMin.y) + sizeDelta.y);
				return new Rect(-m_pivot.x * size.x, -m_pivot.y * size.y, size.x, size.y);
			}
		}

		private Rect ParentRect()
		{
			RectTransform p = parent as RectTransform;
			return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
		}

		private Vector2 AnchorReference()
		{
			Rect pr = ParentRect();
			return new Vector2(pr.x + pr.width * Mathf.Lerp(m_anchorMin.x, m_anchorMax.x, m_pivot.x), pr.y + pr.height * Mathf.Lerp(m_anchorMin.y, m_anchorMax.y, m_pivot.y));
		}
	}
}
