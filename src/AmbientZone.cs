using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// An ambience shown around an actor (a forbidden aegis, ...): enabling it fades its renderers
	/// in over FadeDuration seconds, disabling it fades them out.
	/// </summary>
	public class AmbientZone : GameElement
	{
		public SpriteRenderer[] Renderers = new SpriteRenderer[0];
		public float FadeDuration = 0.3f;

		private bool m_isEnabled;
		private float m_alpha;

		public bool IsEnabled
		{
			get { return m_isEnabled; }
			set { m_isEnabled = value; }
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			applyAlpha();
		}

		public override void Run()
		{
			base.Run();

			float target = m_isEnabled ? 1f : 0f;
			if (m_alpha != target)
			{
				float step = FadeDuration > 0f ? Time.deltaTime / FadeDuration : 1f;
				m_alpha = Mathf.MoveTowards(m_alpha, target, step);
				applyAlpha();
			}
		}

		private void applyAlpha()
		{
			for (int i = 0; i < Renderers.Length; i++)
			{
				SpriteRenderer renderer = Renderers[i];
				Color color = renderer.color;
				color.a = m_alpha;
				renderer.color = color;
				renderer.enabled = m_alpha > 0f;
			}
		}
	}
}
