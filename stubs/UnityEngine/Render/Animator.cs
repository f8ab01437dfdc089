// Stand-in for the engine (UnityEngine): an animator holding its parameters (no state machine runs).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		private readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();

		public float speed { get; set; } = 1f;

		// With no state machine, nothing plays or reads the state.
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { }

		private T Get<T>(string name) { object v; return m_parameters.TryGetValue(name, out v) && v is T ? (T)v : default(T); }

		public void SetBool(string name, bool value) { m_parameters[name] = value; }
		public bool GetBool(string name) { return Get<bool>(name); }
		public void SetInteger(string name, int value) { m_parameters[name] = value; }
		public void SetFloat(string name, float value) { m_parameters[name] = value; }
		public float GetFloat(string name) { return Get<float>(name); }
	}
}
