// Stand-in for the engine (UnityEngine.SceneManagement): a loaded (or loading) scene.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal readonly int m_handle;
		internal Scene(int handle) { m_handle = handle; }
		internal static Scene DontDestroyScene { get { return new Scene(-1); } }

		public int handle { get { return m_handle; } }
		public string name { get { return m_handle == -1 ? "DontDestroyOnLoad" : SceneManager.Info(this)?.Name; } }

		/// <summary>
		/// A scene that is not loaded gives an empty array here; the engine throws an
		/// ArgumentException instead.
		/// </summary>
		public GameObject[] GetRootGameObjects()
		{
			var roots = new List<GameObject>();
			foreach (var go in Simulation.AllGameObjects())
				if (go.transform.parent == null && go.m_scene.m_handle == m_handle) roots.Add(go);
			return roots.ToArray();
		}

		public static bool operator ==(Scene a, Scene b) { return a.m_handle == b.m_handle; }
		public static bool operator !=(Scene a, Scene b) { return a.m_handle != b.m_handle; }
		public override bool Equals(object other) { return other is Scene s && s.m_handle == m_handle; }
		public override int GetHashCode() { return m_handle; }
	}

	public enum LoadSceneMode { Single = 0, Additive = 1 }
}
