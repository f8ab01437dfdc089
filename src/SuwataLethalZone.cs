using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// A bramble grown by a Suwata weapon: a lethal zone sized by SizeFactor and leaning as Type
	/// says (mirrored when it grows to the left). It lives Duration seconds from its enable, then
	/// deactivates, which gives it back to the bramble manager's pool.
	/// </summary>
	public class SuwataLethalZone : GameElement
	{
		#region Inner Types

		public enum EType
		{
			Centered = 0,
			ToRight = 1,
			ToLeft = 2,

			// Names used for brambles laid along a movement.
			Forward = ToRight,
			Backward = ToLeft,
		}

		#endregion

		#region Inspector fields

		public LethalZone LethalZone;
		public BoxCollider2D HitCollider;
		public float Duration = 1f;

		#endregion

		private float m_timer;
		private Vector3 m_baseScale = Vector3.one;
		private bool m_baseScaleRead;

		public EType Type { get; set; }
		public float SizeFactor { get; set; }

		protected override void Awake()
		{
			base.Awake();
			SizeFactor = 1f;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			if (!m_baseScaleRead)
			{
				m_baseScale = m_transform.localScale;
				m_baseScaleRead = true;
			}

			m_timer = 0f;
			float mirror = Type == EType.ToLeft ? -1f : 1f;
			m_transform.localScale = new Vector3(m_baseScale.x * SizeFactor * mirror, m_baseScale.y * SizeFactor, m_baseScale.z);
			LethalZone.gameObject.SetActive(true);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			LethalZone = null;
			HitCollider = null;
		}

		public override void Run()
		{
			base.Run();

			m_timer += Time.deltaTime;
			if (m_timer >= Duration)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
