// Stand-in for the engine (UnityEngine): an animator holding its parameters and the state last played (no state machine runs).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal int m_hash;
		internal float m_normalizedTime;
		public int shortNameHash { get { return m_hash; } }
		public float normalizedTime { get { return m_normalizedTime; } }
		public bool IsName(string name) { return Animator.StringToHash(name) == m_hash; }
	}

	public class Animator : Behaviour
	{
		private readonly Dictionary<int, object> m_parameters = new Dictionary<int, object>();
		private AnimatorStateInfo m_state;

		public float speed { get; set; } = 1f;

		// A stable hash of the name (FNV-1a), the same on every run.
		public static int StringToHash(string name)
		{
			unchecked
			{
				int hash = (int)2166136261;
				if (name != null) foreach (char c in name) hash = (hash ^ c) * 16777619;
				return hash;
			}
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			m_state.m_hash = stateNameHash;
			m_state.m_normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return m_state; }

		private T Get<T>(string name) { object v; return m_parameters.TryGetValue(StringToHash(name), out v) && v is T ? (T)v : default(T); }

		public void SetBool(string name, bool value) { m_parameters[StringToHash(name)] = value; }
		public bool GetBool(string name) { return Get<bool>(name); }
		public void SetInteger(string name, int value) { m_parameters[StringToHash(name)] = value; }
		public int GetInteger(string name) { return Get<int>(name); }
		public void SetFloat(string name, float value) { m_parameters[StringToHash(name)] = value; }
		public float GetFloat(string name) { return Get<float>(name); }
		// With no state machine to consume it, a trigger stays set.
		public void SetTrigger(string name) { m_parameters[StringToHash(name)] = true; }
	}
}
