// Stand-in for the engine (UnityEngine): a component that can be enabled.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		private bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				if (gameObject != null && !m_destroyed && gameObject.activeInHierarchy)
					OnEnabledChanged(value);
			}
		}

		internal virtual void OnEnabledChanged(bool value) { }

		public bool isActiveAndEnabled { get { return m_enabled && gameObject != null && !m_destroyed && gameObject.activeInHierarchy; } }
	}
}
