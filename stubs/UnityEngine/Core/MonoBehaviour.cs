// Stand-in for the engine (UnityEngine): base of the game's scripts (messages, coroutines, Invoke).
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken;
		internal bool m_started;
		internal bool m_enableSent;

		#region Lifecycle
		internal override void OnActivated()
		{
			if (!m_awoken)
			{
				m_awoken = true;
				Simulation.Track(this);
				Messages.Call(this, "Awake");
			}
			if (enabled && !m_destroyed && gameObject.activeInHierarchy) SendEnable();
		}

		internal override void OnDeactivated()
		{
			SendDisable();
			Simulation.StopCoroutines(this, null);
		}

		internal override void OnEnabledChanged(bool value)
		{
			if (value) OnActivated(); else SendDisable();
		}

		internal override void OnDestroyed()
		{
			SendDisable();
			Simulation.StopCoroutines(this, null);
			Simulation.CancelInvokes(this, null);
			if (m_awoken) Messages.Call(this, "OnDestroy");
		}

		private void SendEnable()
		{
			if (m_enableSent) return;
			m_enableSent = true;
			Messages.Call(this, "OnEnable");
			if (!m_started) Simulation.QueueStart(this);
		}

		private void SendDisable()
		{
			if (!m_enableSent) return;
			m_enableSent = false;
			Messages.Call(this, "OnDisable");
		}
		#endregion

		#region Coroutines
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) return null;
			if (m_destroyed || gameObject == null || !gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine);
			Simulation.AddCoroutine(c);
			return c;
		}
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var m = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			return StartCoroutine((IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null));
		}
		#endregion

		#region Invoke
		public void Invoke(string methodName, float time) { Simulation.AddInvoke(this, methodName, time, -1f); }
		/// <summary>
		/// A repeatRate of 0 or less makes this a single call in this stub, while Unity throws for
		/// so small a rate.
		/// </summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Simulation.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { Simulation.CancelInvokes(this, null); }
		public void CancelInvoke(string methodName) { Simulation.CancelInvokes(this, methodName); }
		#endregion
	}
}
